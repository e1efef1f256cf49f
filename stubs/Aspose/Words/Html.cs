// Stand-in for the commercial Aspose.Words library: HTML read with HtmlAgilityPack into Word paragraphs and tables
// (text, bold, italic, underline, size, colour, alignment, line breaks, list bullets).
using System.Globalization;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using HtmlAgilityPack;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words;

internal sealed class HtmlReader
{
    private sealed record Format(bool Bold, bool Italic, bool Underline, double Size, string Color, string Align, bool Pre);

    private static readonly HashSet<string> BlockTags = ["p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "dl", "dt", "dd",
        "blockquote", "pre", "section", "article", "header", "footer", "nav", "aside", "address", "center", "form", "fieldset", "figure",
        "figcaption", "main", "caption", "hr", "tr"];

    private readonly Document _document;
    private readonly List<OpenXmlElement> _blocks = [];
    private W.Paragraph _paragraph;

    private HtmlReader(Document document) => _document = document;

    /// <summary>The body's content as block elements.</summary>
    public static List<OpenXmlElement> Read(Document document, string html)
    {
        var page = new HtmlDocument();
        page.LoadHtml(html);
        var reader = new HtmlReader(document);
        reader.Walk(page.DocumentNode.SelectSingleNode("//body") ?? page.DocumentNode, new Format(false, false, false, 12, null, null, false));
        reader.Close();
        return reader._blocks;
    }

    private void Walk(HtmlNode node, Format format)
    {
        foreach (var child in node.ChildNodes)
        {
            if (child is HtmlTextNode text)
            {
                Text(HtmlEntity.DeEntitize(text.Text), format);
                continue;
            }
            if (child.NodeType != HtmlNodeType.Element)
                continue;
            var name = child.Name.ToLowerInvariant();
            var inner = Style(child, name, format);
            switch (name)
            {
                case "script" or "style" or "head" or "title" or "noscript" or "template":
                    break;
                case "br":
                    Paragraph(inner).Append(new W.Run(new W.Break()));
                    break;
                case "table":
                    Close();
                    _blocks.Add(Table(child, inner));
                    break;
                case var _ when BlockTags.Contains(name):
                    Close();
                    // Every li, whether in an ol or a ul, gets a literal bullet character typed
                    // into its text. Aspose.Words instead imports HTML list items as Word list
                    // paragraphs with real list bullets or numbering.
                    if (name == "li")
                        Text("• ", inner);
                    Walk(child, inner);
                    Close();
                    break;
                // An img has no children, so it falls through here and adds nothing, and an a tag
                // leaves only its text. Aspose.Words imports these as inline pictures and
                // hyperlinks.
                default:
                    Walk(child, inner);
                    break;
            }
        }
    }

    private W.Paragraph Paragraph(Format format)
    {
        if (_paragraph != null)
            return _paragraph;
        _paragraph = new W.Paragraph();
        var justify = format.Align switch
        {
            "center" => W.JustificationValues.Center, "right" => W.JustificationValues.Right, "justify" => W.JustificationValues.Both, _ => (W.JustificationValues?)null
        };
        if (justify != null)
            _paragraph.Append(new W.ParagraphProperties(new W.Justification { Val = justify.Value }));
        return _paragraph;
    }

    private void Close()
    {
        if (_paragraph != null)
            _blocks.Add(_paragraph);
        _paragraph = null;
    }

    /// <summary>White space collapses (but in pre), and none starts a paragraph.</summary>
    private void Text(string text, Format format)
    {
        if (!format.Pre)
            text = Regex.Replace(text, @"\s+", " ");
        var last = _paragraph?.Descendants<W.Text>().LastOrDefault()?.Text;
        if (last == null || last.EndsWith(' '))
            text = text.TrimStart();
        if (text.Length == 0)
            return;
        var run = new W.Run(Properties(format));
        WordEdit.SetRunText(run, text);
        Paragraph(format).Append(run);
    }

    private static W.RunProperties Properties(Format format)
    {
        var properties = new W.RunProperties();
        if (format.Bold)
            properties.Append(new W.Bold());
        if (format.Italic)
            properties.Append(new W.Italic());
        if (format.Color != null)
            properties.Append(new W.Color { Val = format.Color });
        properties.Append(new W.FontSize { Val = ((int)Math.Round(format.Size * 2)).ToString() });
        if (format.Underline)
            properties.Append(new W.Underline { Val = W.UnderlineValues.Single });
        return properties;
    }

    /// <summary>What the element's tag, align/color attributes and inline style say about its text.</summary>
    private static Format Style(HtmlNode node, string name, Format format)
    {
        // Headings become bold text at a fixed point size with no paragraph style. Aspose.Words
        // gives imported h1 to h6 the built-in Heading 1 to Heading 6 styles.
        format = name switch
        {
            "b" or "strong" or "th" => format with { Bold = true },
            "i" or "em" or "cite" or "var" or "dfn" => format with { Italic = true },
            "u" or "ins" => format with { Underline = true },
            "pre" => format with { Pre = true },
            "center" => format with { Align = "center" },
            [ 'h', >= '1' and <= '6' ] => format with { Bold = true, Size = new[] { 24, 18, 14, 12, 10, 8 }[name[1] - '1'] },
            _ => format
        };
        if (node.GetAttributeValue("align", null) is { } align)
            format = format with { Align = align.ToLowerInvariant() };
        if (name == "font" && Hex(node.GetAttributeValue("color", null)) is { } color)
            format = format with { Color = color };
        foreach (Match m in Regex.Matches(node.GetAttributeValue("style", ""), @"([\w-]+)\s*:\s*([^;]+)"))
        {
            var value = m.Groups[2].Value.Trim().ToLowerInvariant();
            format = m.Groups[1].Value.ToLowerInvariant() switch
            {
                "font-weight" => format with { Bold = value is "bold" or "bolder" || int.TryParse(value, out var weight) && weight >= 600 },
                "font-style" => format with { Italic = value is "italic" or "oblique" },
                "text-decoration" => format with { Underline = value.Contains("underline") },
                "text-align" => format with { Align = value },
                "color" => format with { Color = Hex(value) ?? format.Color },
                "font-size" => format with { Size = Size(value, format.Size) },
                _ => format
            };
        }
        return format;
    }

    private static string Hex(string css)
    {
        if (string.IsNullOrWhiteSpace(css))
            return null;
        css = css.Trim();
        if (Regex.IsMatch(css, "^#[0-9a-fA-F]{6}$"))
            return css[1..].ToUpperInvariant();
        var named = System.Drawing.Color.FromName(css);
        return named.IsKnownColor ? $"{named.R:X2}{named.G:X2}{named.B:X2}" : null;
    }

    /// <summary>pt, px (at 96 per inch) and em; anything else keeps the size.</summary>
    private static double Size(string css, double current)
    {
        var m = Regex.Match(css, @"^([\d.]+)\s*(pt|px|em|rem|%)?$");
        if (!m.Success || !double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
            return current;
        return m.Groups[2].Value switch { "px" => v * 0.75, "em" or "rem" => v * current, "%" => v * current / 100, _ => v };
    }

    private OpenXmlElement Table(HtmlNode node, Format format)
    {
        var properties = new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Pct, Width = "5000" });
        var table = new W.Table(properties, new W.TableGrid());
        if (node.GetAttributeValue("border", "0") != "0")
            new Tables.Table(_document, table).SetBorders((LineStyle)1, 0.5, System.Drawing.Color.Black);
        var rows = node.ChildNodes.SelectMany(n => n.Name == "tr" ? [n] : n.Name is "thead" or "tbody" or "tfoot" ? n.ChildNodes.Where(r => r.Name == "tr") : []);
        foreach (var tr in rows)
        {
            var row = new W.TableRow();
            // Colspan and rowspan are ignored, so each td or th is one grid cell. Aspose.Words
            // merges cells as those attributes ask.
            foreach (var td in tr.ChildNodes.Where(c => c.Name is "td" or "th"))
            {
                var reader = new HtmlReader(_document);
                reader.Walk(td, Style(td, td.Name, format));
                reader.Close();
                var cell = row.AppendChild(new W.TableCell(new W.TableCellProperties(new W.TableCellWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" })));
                cell.Append(reader._blocks);
                if (cell.LastChild is not W.Paragraph)
                    cell.Append(new W.Paragraph());
            }
            if (row.HasChildren)
                table.Append(row);
        }
        var columns = table.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Count()).DefaultIfEmpty(0).Max();
        if (columns == 0)
            return new W.Paragraph();
        for (var i = 0; i < columns; i++)
            table.GetFirstChild<W.TableGrid>().Append(new W.GridColumn { Width = (WordLayout.TextWidthTwips(_document) / columns).ToString() });
        return table;
    }
}
