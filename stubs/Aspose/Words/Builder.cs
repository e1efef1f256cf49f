// Stand-in for the commercial Aspose.Words library: the document builder, a cursor in a paragraph that writes runs,
// tables and images as OpenXml elements.
using Aspose.Words.Drawing;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words;

public class DocumentBuilder
{
    private readonly Document _document;
    private W.Paragraph _paragraph;
    /// <summary>The element the cursor is in (the paragraph, or a hyperlink... inside it).</summary>
    private OpenXmlCompositeElement _container;
    /// <summary>The cursor is after this element (null: at the container's start).</summary>
    private OpenXmlElement _after;
    /// <summary>What stood before the cursor, nearest first: where the cursor stays when _after is taken out.</summary>
    private List<OpenXmlElement> _before = [];
    private W.RunProperties _properties = new();
    private W.Table _table;
    private W.TableRow _row;
    private W.TableCell _cell;

    /// <summary>The cursor starts at the start of the document, which needs a section to build in.</summary>
    public DocumentBuilder(Document doc)
    {
        _document = doc;
        var body = doc.Body;
        if (!body.HasChildren)
            throw new InvalidOperationException("The document has no section to build in.");
        _paragraph = body.Elements<W.Paragraph>().FirstOrDefault()
                     ?? body.InsertBefore(new W.Paragraph(), body.GetFirstChild<W.SectionProperties>());
        _container = _paragraph;
    }

    public Node CurrentNode
    {
        get
        {
            var next = Anchor() is { } anchor ? anchor.NextSibling() : _container.FirstChild;
            while (next != null && !Node.IsNode(next))
                next = next.NextSibling();
            return Node.Wrap(_document, next);
        }
    }

    /// <summary>The formatting of what Write puts in.</summary>
    public Font Font => new(_document, _ => _properties, () => _paragraph);

    public RowFormat RowFormat { get; } = new();

    /// <summary>Puts the cursor just after the bookmark's start and takes its formatting from the run there.</summary>
    public bool MoveToBookmark(string bookmarkName)
    {
        var start = _document.FindBookmark(bookmarkName);
        if (start == null)
            return false;
        _table = null;
        _row = null;
        _cell = null;
        if (start.Ancestors<W.Paragraph>().FirstOrDefault() is { } paragraph)
        {
            _paragraph = paragraph;
            _container = (OpenXmlCompositeElement)start.Parent;
            _after = start;
            _before = start.ElementsBefore().Reverse().ToList();
        }
        else
        {
            var order = WordEdit.Top(start).Descendants().ToList();
            _paragraph = order.Skip(order.IndexOf(start)).OfType<W.Paragraph>().FirstOrDefault() ?? start.InsertAfterSelf(new W.Paragraph());
            _container = _paragraph;
            _after = _paragraph.ParagraphProperties;
            _before = [];
        }
        var end = WordEdit.EndOf(start);
        var after = (_after == null ? _container.ChildElements : _container.ChildElements.SkipWhile(e => e != _after).Skip(1)).ToList();
        var inside = after.TakeWhile(e => e != end).OfType<W.Run>().FirstOrDefault();
        var model = inside ?? _before.OfType<W.Run>().FirstOrDefault() ?? after.OfType<W.Run>().FirstOrDefault();
        _properties = model?.RunProperties?.CloneNode(true) as W.RunProperties ?? WordEdit.MarkProperties(_paragraph) ?? new W.RunProperties();
        return true;
    }

    private OpenXmlElement Anchor()
    {
        if (_after != null && _after.Parent == _container)
            return _after;
        return _before.FirstOrDefault(e => e.Parent == _container);
    }

    /// <summary>Puts an inline element at the cursor (or into the table cell being built) and moves the cursor after it.</summary>
    private void Insert(OpenXmlElement element)
    {
        if (_cell != null)
        {
            (_cell.Elements<W.Paragraph>().LastOrDefault() ?? _cell.AppendChild(new W.Paragraph())).Append(element);
            return;
        }
        if (Anchor() is { } anchor)
            anchor.InsertAfterSelf(element);
        else
            _container.InsertAt(element, _container is W.Paragraph { ParagraphProperties: not null } ? 1 : 0);
        _after = element;
    }

    /// <summary>
    /// Puts a table or paragraph before the cursor's paragraph; text before the cursor is first split off into a
    /// paragraph of its own, so the block lands at the cursor.
    /// </summary>
    private void InsertBlock(OpenXmlElement block)
    {
        if (_paragraph.Parent == null)
            _document.Body.InsertBefore(_paragraph, _document.Body.GetFirstChild<W.SectionProperties>());
        if (_container == _paragraph && Anchor() is { } anchor)
        {
            var head = _paragraph.ChildElements.TakeWhile(e => e != anchor).Append(anchor).Where(e => e is not W.ParagraphProperties).ToList();
            var last = head.FindLastIndex(e => e.Descendants<W.Text>().Any(t => t.Text.Length > 0) || e.Descendants<W.Drawing>().Any());
            if (last >= 0)
            {
                var split = new W.Paragraph();
                if (_paragraph.ParagraphProperties?.CloneNode(true) is W.ParagraphProperties properties)
                {
                    properties.SectionProperties = null;
                    split.Append(properties);
                }
                foreach (var e in head.Take(last + 1))
                {
                    e.Remove();
                    split.Append(e);
                }
                _paragraph.InsertBeforeSelf(split);
            }
        }
        _paragraph.InsertBeforeSelf(block);
    }

    public Table StartTable()
    {
        _table = new W.Table(new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }), new W.TableGrid());
        _row = null;
        _cell = null;
        InsertBlock(_table);
        return new Table(_document, _table);
    }

    /// <summary>A new cell at the end of the row being built (the row and the table are started when needed).</summary>
    public Cell InsertCell()
    {
        if (_table == null)
            StartTable();
        if (_row == null)
            _table.Append(_row = new W.TableRow());
        _cell = _row.AppendChild(new W.TableCell(new W.TableCellProperties()));
        return new Cell(_document, _cell);
    }

    /// <summary>Ends the row; RowFormat's height (when its rule is set) is given to it.</summary>
    public void EndRow()
    {
        if (_row == null)
            return;
        foreach (var cell in _row.Elements<W.TableCell>().Where(c => c.LastChild is not W.Paragraph))
            cell.Append(new W.Paragraph());
        if ((int)RowFormat.HeightRule != 0 && RowFormat.Height > 0)
            _row.PrependChild(new W.TableRowProperties(new W.TableRowHeight
            {
                Val = (uint)Math.Round(RowFormat.Height * 20),
                HeightType = RowFormat.HeightRule == HeightRule.Exactly ? W.HeightRuleValues.Exact : W.HeightRuleValues.AtLeast
            }));
        _row = null;
        _cell = null;
    }

    /// <summary>Ends the table: its grid gets as many equal columns as its widest row has cells.</summary>
    public void EndTable()
    {
        EndRow();
        if (_table == null)
            return;
        var columns = _table.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Count()).DefaultIfEmpty(0).Max();
        if (columns == 0)
            _table.Remove();
        var width = WordLayout.TextWidthTwips(_document) / Math.Max(1, columns);
        var grid = _table.GetFirstChild<W.TableGrid>();
        for (var i = 0; i < columns; i++)
            grid.Append(new W.GridColumn { Width = width.ToString() });
        _table = null;
    }

    public void Write(string text)
    {
        var run = new W.Run(_properties.CloneNode(true));
        WordEdit.SetRunText(run, text);
        Insert(run);
    }

    /// <summary>The HTML's paragraphs and tables (HtmlAgilityPack) go in at the cursor.</summary>
    public void InsertHtml(string html)
    {
        foreach (var block in HtmlReader.Read(_document, html))
            InsertBlock(block);
    }

    public Shape InsertImage(string fileName) => InsertImage(File.ReadAllBytes(fileName), 0, 0);

    public Shape InsertImage(Stream stream)
    {
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return InsertImage(copy.ToArray(), 0, 0);
    }

    /// <summary>The size in points; 0 or less takes the image's own size.</summary>
    public Shape InsertImage(string fileName, double width, double height) => InsertImage(File.ReadAllBytes(fileName), width, height);

    private Shape InsertImage(byte[] data, double width, double height)
    {
        var shape = Shape.Create(_document, PartOf(_paragraph), data, width, height);
        Insert(new W.Run(_properties.CloneNode(true), shape.Drawing));
        return shape;
    }

    internal static OpenXmlPart PartOf(OpenXmlElement e) =>
        (WordEdit.Top(e) as OpenXmlPartRootElement)?.OpenXmlPart;
}
