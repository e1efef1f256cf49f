// Stand-in for the commercial Aspose.Html library: the document is parsed with HtmlAgilityPack and its text rendered
// plainly (StandIn.PlainPdf) on A4 pages: block elements as paragraphs, headings larger and bold, no styles or images.
using System.Text.RegularExpressions;
using Aspose.StandIn;
using HtmlAgilityPack;

namespace Aspose.Html
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Html", licenseName);
    }
}

namespace Aspose.Html
{
    public class HTMLDocument : IDisposable
    {
        internal readonly HtmlDocument Document = new();

        /// <summary>Loads a local file, given as a path or a file: URI.</summary>
        public HTMLDocument(string address)
        {
            var path = Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : address;
            Document.Load(path);
        }

        /// <summary>Lets go of the parsed nodes.</summary>
        public void Dispose() => Document.DocumentNode.RemoveAllChildren();
    }

    /// <summary>The visible text of an HTML document as plain layout blocks.</summary>
    internal sealed class HtmlText
    {
        private static readonly HashSet<string> Hidden = ["head", "title", "script", "style", "noscript", "template"];
        private static readonly HashSet<string> BlockNames =
        [
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "dl", "dt", "dd", "tr", "table", "caption", "pre",
            "blockquote", "section", "article", "header", "footer", "main", "nav", "aside", "address", "figure", "figcaption",
            "form", "fieldset", "hr", "body"
        ];
        private static readonly double[] HeadingSizes = [24, 18, 14, 12, 11, 10];

        private readonly List<TextBlock> _blocks = new();
        private TextBlock _current;

        public static List<TextBlock> Read(HtmlDocument document)
        {
            var text = new HtmlText();
            text.Walk(document.DocumentNode, 11, false, false, false);
            text.Flush();
            return text._blocks;
        }

        private void Walk(HtmlNode node, double size, bool bold, bool italic, bool pre)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                Add(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text), size, bold, italic, pre);
                return;
            }
            var name = node.Name.ToLowerInvariant();
            if (node.NodeType == HtmlNodeType.Comment || Hidden.Contains(name))
                return;
            if (name == "br")
            {
                Add("\n", size, bold, italic, true);
                return;
            }
            if (name.Length == 2 && name[0] == 'h' && name[1] is >= '1' and <= '6')
            {
                size = HeadingSizes[name[1] - '1'];
                bold = true;
            }
            bold |= name is "b" or "strong" or "th";
            italic |= name is "i" or "em";
            pre |= name == "pre";
            var block = BlockNames.Contains(name);
            if (block)
                Flush();
            if (name == "li")
                Add("• ", size, bold, italic, pre);
            foreach (var child in node.ChildNodes)
                Walk(child, size, bold, italic, pre);
            if (name is "td" or "th")
                Add(" ", size, bold, italic, true);
            if (block)
                Flush();
        }

        /// <summary>Adds text to the current paragraph; outside pre, white space collapses to one space and none starts a line.</summary>
        private void Add(string text, double size, bool bold, bool italic, bool pre)
        {
            _current ??= new TextBlock();
            text = pre ? text.Replace("\t", "    ") : Regex.Replace(text, @"\s+", " ");
            var last = _current.Runs.LastOrDefault()?.Text;
            if (!pre && (last == null || last.EndsWith(' ') || last.EndsWith('\n')))
                text = text.TrimStart(' ');
            if (text.Length > 0)
                _current.Runs.Add(new TextRun { Text = text, Size = size, Bold = bold, Italic = italic });
        }

        private void Flush()
        {
            if (_current != null && _current.Runs.Any(r => r.Text.Trim().Length > 0))
                _blocks.Add(_current);
            _current = null;
        }
    }
}

namespace Aspose.Html.Saving
{
    public class PdfSaveOptions
    {
        public PdfSaveOptions() { }

        /// <summary>Kept; the plain renderer draws no images for it to act on.</summary>
        public int JpegQuality { internal get; set; }
    }
}

namespace Aspose.Html.Converters
{
    public static class Converter
    {
        public static void ConvertHTML(Aspose.Html.HTMLDocument document, Aspose.Html.Saving.PdfSaveOptions options, string outputPath)
        {
            var blocks = Aspose.Html.HtmlText.Read(document.Document);
            using var stream = File.Create(outputPath);
            PlainPdf.Save(blocks, stream);
        }
    }
}
