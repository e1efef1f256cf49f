// Stand-in for the commercial Aspose.Pdf library: the text of an HTML fragment or page (HtmlAgilityPack) as paragraphs
// for the plain renderer of StandIn/PlainPdf.cs; it renders plainly (text, bold and italic, font size in pt or px).
using System.Text.RegularExpressions;
using Aspose.StandIn;
using HtmlAgilityPack;

namespace Aspose.Pdf
{
    /// <summary>
    /// Walks the HTML node tree into paragraphs: block tags start a new paragraph, table cells
    /// follow one another on one line separated by a space, images give nothing and colours set in
    /// styles are ignored, unlike Aspose's HtmlFragment, which lays out tables and draws images and
    /// coloured text.
    /// </summary>
    internal static class HtmlText
    {
        private static readonly HashSet<string> BlockTags = new()
        {
            "p", "div", "pre", "br", "li", "tr", "table", "ul", "ol", "blockquote", "h1", "h2", "h3", "h4", "h5", "h6", "hr"
        };

        private static readonly HashSet<string> Skipped = new() { "script", "style", "head", "title" };

        public static List<TextBlock> Blocks(string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html ?? "");
            var blocks = new List<TextBlock> { new() };
            Walk(document.DocumentNode, blocks, new TextRun(), false);
            return blocks.Where(b => b.Runs.Count > 0).ToList();
        }

        private static void Walk(HtmlNode node, List<TextBlock> blocks, TextRun format, bool pre)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                var text = HtmlEntity.DeEntitize(node.InnerText);
                if (!pre)
                {
                    text = Regex.Replace(text, @"\s+", " ");
                    if (blocks[^1].Runs.Count == 0)
                        text = text.TrimStart();
                }
                var lines = text.Replace("\r\n", "\n").Split('\n');
                for (var i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                        NewBlock(blocks, true);
                    if (lines[i].Length > 0 || pre)
                        blocks[^1].Runs.Add(new TextRun { Text = lines[i], Size = format.Size, Bold = format.Bold, Italic = format.Italic, Color = format.Color });
                }
                return;
            }
            var name = node.Name.ToLowerInvariant();
            if (node.NodeType != HtmlNodeType.Element && node.NodeType != HtmlNodeType.Document || Skipped.Contains(name))
                return;
            var style = node.GetAttributeValue("style", "");
            var inner = new TextRun
            {
                Size = FontSize(style) ?? (name.Length == 2 && name[0] == 'h' && char.IsDigit(name[1]) ? 20 - 2 * (name[1] - '0') : format.Size),
                Bold = format.Bold || name is "b" or "strong" or "th" || name.Length == 2 && name[0] == 'h' && char.IsDigit(name[1])
                       || Regex.IsMatch(style, @"font-weight\s*:\s*(bold|[6-9]00)"),
                Italic = format.Italic || name is "i" or "em",
                Color = format.Color,
            };
            var block = BlockTags.Contains(name);
            if (block)
                NewBlock(blocks, name == "br");
            foreach (var child in node.ChildNodes)
                Walk(child, blocks, inner, pre || name == "pre");
            if (name is "td" or "th" && blocks[^1].Runs.Count > 0)
                blocks[^1].Runs.Add(new TextRun { Text = " ", Size = inner.Size });
            if (block)
                NewBlock(blocks, false);
        }

        /// <summary>Starts a new paragraph (an empty line stays one only where asked, as after a line break).</summary>
        private static void NewBlock(List<TextBlock> blocks, bool keepEmpty)
        {
            if (blocks[^1].Runs.Count == 0 && keepEmpty)
                blocks[^1].Runs.Add(new TextRun { Text = "" });
            if (blocks[^1].Runs.Count > 0)
                blocks.Add(new TextBlock());
        }

        private static double? FontSize(string style)
        {
            var match = Regex.Match(style, @"font-size\s*:\s*([\d.]+)\s*(pt|px)", RegexOptions.IgnoreCase);
            if (!match.Success || !double.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var size))
                return null;
            return match.Groups[2].Value.Equals("px", StringComparison.OrdinalIgnoreCase) ? size * 0.75 : size;
        }
    }
}
