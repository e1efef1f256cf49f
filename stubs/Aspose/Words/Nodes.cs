// Stand-in for the commercial Aspose.Words library: the nodes, each a view of an OpenXml element (w:p, w:r,
// w:bookmarkStart, w:bookmarkEnd), and the edits on bookmarks and run text.
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words;

public abstract class Node
{
    internal readonly Document Document;
    internal readonly OpenXmlElement Element;

    private protected Node(Document document, OpenXmlElement element)
    {
        Document = document;
        Element = element;
    }

    public Range Range => new(Document, () => [Element]);

    /// <summary>The next sibling that is a node (properties and proofing marks are not).</summary>
    public Node NextSibling
    {
        get
        {
            var next = Element.NextSibling();
            while (next != null && !IsNode(next))
                next = next.NextSibling();
            return Wrap(Document, next);
        }
    }

    /// <summary>
    /// Any type but Paragraph looks for the nearest enclosing run. Aspose.Words returns the nearest
    /// ancestor of the requested type, such as a table or section.
    /// </summary>
    public Node GetAncestor(NodeType ancestorType) => Wrap(Document, ancestorType == NodeType.Paragraph
        ? Element.Ancestors<W.Paragraph>().FirstOrDefault()
        : Element.Ancestors<W.Run>().FirstOrDefault());

    internal static bool IsNode(OpenXmlElement e) =>
        e is not (W.ParagraphProperties or W.RunProperties or W.ProofError or W.TableProperties or W.TableGrid
            or W.TableRowProperties or W.TableCellProperties or W.SectionProperties);

    internal static Node Wrap(Document document, OpenXmlElement e) => e switch
    {
        null => null,
        W.Run run => new Run(document, run),
        W.Paragraph paragraph => new Paragraph(document, paragraph),
        W.BookmarkStart start => new BookmarkStart(document, start),
        W.BookmarkEnd end => new BookmarkEnd(document, end),
        _ => new OtherNode(document, e)
    };

    /// <summary>
    /// Any type but Run collects paragraphs, so asking for tables or for any node gives paragraphs
    /// here. Aspose.Words collects nodes of exactly the requested type.
    /// </summary>
    internal static NodeCollection Find(Document document, IEnumerable<OpenXmlElement> scope, NodeType type, bool deep, bool withScope) =>
        new(scope.SelectMany(e => (withScope ? new[] { e } : []).Concat(deep ? e.Descendants() : withScope ? [] : e.ChildElements))
            .Where(e => type == NodeType.Run ? e is W.Run : e is W.Paragraph)
            .Select(e => Wrap(document, e)));

    /// <summary>Moves the element here from wherever it is.</summary>
    internal static OpenXmlElement Take(Node node)
    {
        if (node.Element.Parent != null)
            node.Element.Remove();
        return node.Element;
    }
}

/// <summary>Any element the callers do not name (a table, a hyperlink, a field...).</summary>
internal sealed class OtherNode : Node
{
    public OtherNode(Document document, OpenXmlElement element) : base(document, element) { }
}

public class Paragraph : Node
{
    public Paragraph(Document doc) : this(doc, new W.Paragraph()) { }
    internal Paragraph(Document doc, W.Paragraph paragraph) : base(doc, paragraph) { }

    private W.Paragraph P => (W.Paragraph)Element;

    public ParagraphFormat ParagraphFormat => new(P);

    /// <summary>The paragraph mark's formatting (w:pPr/w:rPr).</summary>
    public Font ParagraphBreakFont => new(Document, create =>
    {
        if (!create)
            return P.ParagraphProperties?.ParagraphMarkRunProperties;
        var properties = P.ParagraphProperties ??= new W.ParagraphProperties();
        return properties.ParagraphMarkRunProperties ??= new W.ParagraphMarkRunProperties();
    }, () => P);

    public void AppendChild(Node newChild) => P.AppendChild(Take(newChild));

    public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => Find(Document, [P], nodeType, isDeep, false);
}

public class Run : Node
{
    public Run(Document doc) : this(doc, new W.Run()) { }
    internal Run(Document doc, W.Run run) : base(doc, run) { }

    private W.Run R => (W.Run)Element;

    /// <summary>Tabs read as '\t', line breaks as '\v' (ControlChar.LineBreak); set, '\n' and '\v' become line breaks.</summary>
    public string Text
    {
        get => WordEdit.RunText(R);
        set => WordEdit.SetRunText(R, value);
    }

    public Font Font => new(Document, create => create ? R.RunProperties ??= new W.RunProperties() : R.RunProperties, () => R);
}

public class BookmarkStart : Node
{
    public BookmarkStart(Document doc, string name) : this(doc, new W.BookmarkStart { Name = name, Id = doc.NewId().ToString() })
    {
        doc.MadeBookmarks[name] = ((W.BookmarkStart)Element).Id!.Value;
    }

    internal BookmarkStart(Document doc, W.BookmarkStart start) : base(doc, start) { }
}

public class BookmarkEnd : Node
{
    /// <summary>Closes the bookmark of that name (made before by BookmarkStart, or already in the document).</summary>
    public BookmarkEnd(Document doc, string name) : this(doc, new W.BookmarkEnd
    {
        Id = doc.MadeBookmarks.TryGetValue(name, out var id) ? id : doc.FindBookmark(name)?.Id?.Value ?? doc.NewId().ToString()
    })
    { }

    internal BookmarkEnd(Document doc, W.BookmarkEnd end) : base(doc, end) { }
}

public class ParagraphFormat
{
    private readonly W.Paragraph _paragraph;

    internal ParagraphFormat(W.Paragraph paragraph) => _paragraph = paragraph;

    private W.ParagraphProperties Properties => _paragraph.ParagraphProperties ??= new W.ParagraphProperties();

    /// <summary>
    /// The property has only a setter, so the alignment cannot be read back, while Aspose.Words
    /// makes it read-write. Justify, and every value other than Center and Right, is written as
    /// left alignment.
    /// </summary>
    public ParagraphAlignment Alignment
    {
        set => Properties.Justification = new W.Justification
        {
            Val = value switch
            {
                ParagraphAlignment.Center => W.JustificationValues.Center,
                ParagraphAlignment.Right => W.JustificationValues.Right,
                _ => W.JustificationValues.Left
            }
        };
    }

    /// <summary>In points (written in twips).</summary>
    public double LeftIndent
    {
        // The property is write-only, while Aspose.Words also lets the indent be read.
        set => (Properties.Indentation ??= new W.Indentation()).Left = ((int)Math.Round(value * 20)).ToString();
    }
}

/// <summary>
/// This class carries only a font. A style in Aspose.Words also has a name, a paragraph format, a
/// base style and more.
/// </summary>
public class Style
{
    internal Style(Font font) => Font = font;
    public Font Font { get; }
}

/// <summary>Edits on the OpenXml tree: bookmark text, run text.</summary>
internal static class WordEdit
{
    public static W.BookmarkEnd EndOf(W.BookmarkStart start) =>
        Top(start).Descendants<W.BookmarkEnd>().FirstOrDefault(e => e.Id?.Value == start.Id?.Value);

    public static OpenXmlElement Top(OpenXmlElement e)
    {
        while (e.Parent != null)
            e = e.Parent;
        return e;
    }

    public static bool Attached(OpenXmlElement e, OpenXmlElement root) => e != null && Top(e) == root;

    /// <summary>
    /// Removes the runs between the bookmark's start and end (and the paragraphs and tables wholly between them; a range
    /// over several paragraphs becomes one), then puts the text in one run after the start, formatted as the first run
    /// removed (else the run before the start, else the paragraph mark).
    /// </summary>
    public static void SetBookmarkText(W.BookmarkStart start, string text)
    {
        var end = EndOf(start);
        var root = Top(start);
        var order = root.Descendants().ToList();
        var from = order.IndexOf(start);
        var to = end == null ? from : order.IndexOf(end);
        var between = order.Skip(from + 1).Take(Math.Max(0, to - from - 1)).ToList();
        var runs = between.OfType<W.Run>().Where(r => !r.Ancestors<W.Run>().Any()).ToList();
        var startParagraph = start.Ancestors<W.Paragraph>().FirstOrDefault();
        var endParagraph = end?.Ancestors<W.Paragraph>().FirstOrDefault();
        var model = runs.FirstOrDefault(r => RunText(r).Length > 0) ?? runs.FirstOrDefault()
                    ?? order.Take(from).OfType<W.Run>().LastOrDefault(r => startParagraph != null && r.Ancestors<W.Paragraph>().FirstOrDefault() == startParagraph);
        var properties = model?.RunProperties?.CloneNode(true) as W.RunProperties ?? MarkProperties(startParagraph);

        foreach (var run in runs)
            run.Remove();
        var endAncestors = end?.Ancestors().ToHashSet() ?? [];
        foreach (var block in between.Where(e => e is W.Paragraph or W.Table && !endAncestors.Contains(e)).ToList())
            if (Attached(block, root))
                block.Remove();
        foreach (var holder in between.Where(e => e is W.Hyperlink or W.SimpleField or W.InsertedRun && !e.Descendants<W.Run>().Any()).ToList())
            if (Attached(holder, root))
                holder.Remove();
        if (startParagraph != null && endParagraph != null && startParagraph != endParagraph && startParagraph.Parent == endParagraph.Parent)
        {
            foreach (var child in endParagraph.ChildElements.Where(c => c is not W.ParagraphProperties).ToList())
            {
                child.Remove();
                startParagraph.Append(child);
            }
            endParagraph.Remove();
        }

        if (string.IsNullOrEmpty(text))
            return;
        var newRun = new W.Run();
        if (properties != null)
            newRun.RunProperties = properties;
        SetRunText(newRun, text);
        if (startParagraph != null)
            start.InsertAfterSelf(newRun);
        else if (root.Descendants<W.Paragraph>().FirstOrDefault(p => order.IndexOf(p) > from) is { } next)
            next.InsertAt(newRun, next.ParagraphProperties == null ? 0 : 1);
        else
            start.InsertAfterSelf(new W.Paragraph(newRun));
    }

    /// <summary>The paragraph mark's formatting as run properties (revision marks left out).</summary>
    public static W.RunProperties MarkProperties(W.Paragraph paragraph) =>
        paragraph?.ParagraphProperties?.ParagraphMarkRunProperties is { } mark
            ? new W.RunProperties(mark.ChildElements.Where(c => c.LocalName is not ("ins" or "del" or "moveFrom" or "moveTo")).Select(c => c.CloneNode(true)))
            : null;

    public static string RunText(W.Run run) => string.Concat(run.ChildElements.Select(c => c switch
    {
        W.Text t => t.Text,
        W.TabChar => "\t",
        W.Break b => b.Type?.Value == W.BreakValues.Page ? "\f" : "\v",
        W.CarriageReturn => "\v",
        W.NoBreakHyphen => "-",
        _ => ""
    }));

    public static void SetRunText(W.Run run, string text)
    {
        foreach (var child in run.ChildElements.Where(c => c is not W.RunProperties).ToList())
            child.Remove();
        var part = new System.Text.StringBuilder();
        void Flush()
        {
            if (part.Length > 0)
                run.Append(new W.Text(part.ToString()) { Space = SpaceProcessingModeValues.Preserve });
            part.Clear();
        }
        text ??= "";
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (c is '\t' or '\v' or '\n' or '\r' or '\f')
            {
                Flush();
                if (c == '\t')
                    run.Append(new W.TabChar());
                else if (c == '\f')
                    run.Append(new W.Break { Type = W.BreakValues.Page });
                else if (!(c == '\n' && i > 0 && text[i - 1] == '\r'))
                    run.Append(new W.Break());
            }
            else
                part.Append(c);
        }
        Flush();
    }
}
