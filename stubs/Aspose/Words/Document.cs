// Stand-in for the commercial Aspose.Words library: the document, a DOCX package opened editable in memory with
// DocumentFormat.OpenXml; variables and revision tracking live in its settings part, so they survive save and load.
using System.Collections;
using Aspose.Words.Loading;
using Aspose.Words.Saving;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words;

public class Document
{
    internal WordprocessingDocument Package;
    private MemoryStream _buffer;
    private int _nextId = -1;
    /// <summary>Ids given to BookmarkStart nodes made by the caller, so their BookmarkEnd gets the same.</summary>
    internal readonly Dictionary<string, string> MadeBookmarks = new();

    public Document() => Open(Blank());

    public Document(string fileName) : this(fileName, null) { }

    public Document(Stream stream)
    {
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        Load(copy.ToArray(), null);
    }

    public Document(string fileName, LoadOptions loadOptions) => Load(File.ReadAllBytes(fileName), loadOptions);

    /// <summary>A DOCX opens as it is; HTML (asked for, or found by its content) is read into a new document.</summary>
    private void Load(byte[] data, LoadOptions options)
    {
        var zip = data.Length > 4 && data[0] == 'P' && data[1] == 'K';
        if (zip && options?.LoadFormat != LoadFormat.Html)
        {
            Open(data);
            return;
        }
        var text = new StreamReader(new MemoryStream(data), true).ReadToEnd();
        // Only DOCX and HTML input is read in this stub, and anything else throws, unlike
        // Aspose.Words, which detects and loads further formats such as DOC, RTF and ODT.
        if (options?.LoadFormat != LoadFormat.Html && !text.TrimStart().StartsWith('<'))
            throw new InvalidDataException("The input is neither a Word document (DOCX) nor HTML.");
        Open(Blank());
        Body.RemoveAllChildren<W.Paragraph>();
        foreach (var block in HtmlReader.Read(this, text))
            Body.InsertBefore(block, Body.GetFirstChild<W.SectionProperties>());
        if (!Body.Elements<W.Paragraph>().Any())
            Body.PrependChild(new W.Paragraph());
    }

    private void Open(byte[] data)
    {
        _buffer = new MemoryStream();
        _buffer.Write(data);
        Package = WordprocessingDocument.Open(_buffer, true);
        if (Package.MainDocumentPart?.Document?.Body == null)
            throw new InvalidDataException("The package holds no Word document.");
        if (Package.DocumentType != WordprocessingDocumentType.Document)
            Package.ChangeDocumentType(WordprocessingDocumentType.Document);
    }

    /// <summary>A new DOCX: one empty paragraph on an A4 page, Times New Roman 12 pt as the document default.</summary>
    private static byte[] Blank()
    {
        using var stream = new MemoryStream();
        using (var package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            var main = package.AddMainDocumentPart();
            main.Document = new W.Document(new W.Body(new W.Paragraph(), NewSection()));
            var fonts = new W.RunFonts { Ascii = "Times New Roman", HighAnsi = "Times New Roman", EastAsia = "Times New Roman", ComplexScript = "Times New Roman" };
            main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(new W.DocDefaults(new W.RunPropertiesDefault(
                new W.RunPropertiesBaseStyle(fonts, new W.FontSize { Val = "24" }, new W.FontSizeComplexScript { Val = "24" }))));
        }
        return stream.ToArray();
    }

    private static W.SectionProperties NewSection() => new(
        new W.PageSize { Width = 11906, Height = 16838 },
        new W.PageMargin { Top = 1134, Right = 1134, Bottom = 1134, Left = 1134, Header = 709, Footer = 709, Gutter = 0 });

    internal MainDocumentPart Main => Package.MainDocumentPart;
    internal W.Body Body => Main.Document.Body;

    /// <summary>Body, then headers, then footers: where bookmarks and runs are looked for.</summary>
    internal IEnumerable<OpenXmlElement> Roots =>
        new OpenXmlElement[] { Body }.Concat(Main.HeaderParts.Select(p => p.Header)).Concat(Main.FooterParts.Select(p => p.Footer))
            .Where(r => r != null);

    public Range Range => new(this, () => Roots);

    public bool TrackRevisions
    {
        get => Settings(false)?.GetFirstChild<W.TrackRevisions>() is { } track && track.Val?.Value != false;
        set
        {
            var settings = Settings(true);
            settings.RemoveAllChildren<W.TrackRevisions>();
            if (value)
                settings.AddChild(new W.TrackRevisions(), false);
        }
    }

    public VariableCollection Variables => new(this);

    public SectionCollection Sections => new(this);

    /// <summary>Takes out every section: the body is left empty, with no page setup, headers or footers.</summary>
    public void RemoveAllChildren()
    {
        Body.RemoveAllChildren();
        Main.DeleteParts(Main.HeaderParts.ToList());
        Main.DeleteParts(Main.FooterParts.ToList());
    }

    /// <summary>A document with no section gets one: an empty paragraph on a bare A4 page.</summary>
    public void EnsureMinimum()
    {
        if (!Body.HasChildren)
            Body.Append(new W.Paragraph(), NewSection());
    }

    internal W.Settings Settings(bool create)
    {
        if (create && Main.DocumentSettingsPart?.Settings == null)
            (Main.DocumentSettingsPart ?? Main.AddNewPart<DocumentSettingsPart>()).Settings = new W.Settings();
        return Main.DocumentSettingsPart?.Settings;
    }

    internal W.Styles Styles(bool create)
    {
        if (create && Main.StyleDefinitionsPart?.Styles == null)
            (Main.StyleDefinitionsPart ?? Main.AddNewPart<StyleDefinitionsPart>()).Styles = new W.Styles();
        return Main.StyleDefinitionsPart?.Styles;
    }

    internal W.Style FindStyle(string id) =>
        id == null ? null : Styles(false)?.Elements<W.Style>().FirstOrDefault(s => s.StyleId?.Value == id);

    /// <summary>The paragraph's style, or the default paragraph style.</summary>
    internal string ParagraphStyleId(W.Paragraph paragraph) =>
        paragraph?.ParagraphProperties?.ParagraphStyleId?.Val?.Value
        ?? Styles(false)?.Elements<W.Style>().FirstOrDefault(s => s.Type?.Value == W.StyleValues.Paragraph && s.Default?.Value == true)?.StyleId?.Value;

    internal W.BookmarkStart FindBookmark(string name) => BookmarkCollection.Find(Roots, name);

    /// <summary>A number not yet used as a bookmark id or a drawing id.</summary>
    internal int NewId()
    {
        if (_nextId < 0)
        {
            var used = Roots.SelectMany(r => r.Descendants())
                .Select(e => e is W.BookmarkStart s ? s.Id?.Value : e.LocalName == "docPr" ? e.GetAttributes().FirstOrDefault(a => a.LocalName == "id").Value : null);
            _nextId = used.Select(v => int.TryParse(v, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
        }
        return _nextId++;
    }

    private static void ToFile(string fileName, Action<Stream> save)
    {
        using var file = File.Create(fileName);
        save(file);
    }

    public void Save(string fileName, SaveFormat saveFormat) => ToFile(fileName, s => Save(s, saveFormat));
    public void Save(Stream stream, SaveFormat saveFormat) => Write(stream, saveFormat, new PdfSaveOptions(), false, null);
    public void Save(string fileName, PdfSaveOptions saveOptions) => ToFile(fileName, s => Save(s, saveOptions));
    public void Save(Stream stream, PdfSaveOptions saveOptions) =>
        Write(stream, SaveFormat.Pdf, saveOptions, saveOptions.MemoryOptimization, saveOptions.TempFolder);
    public void Save(string fileName, OoxmlSaveOptions saveOptions) => ToFile(fileName, s => Save(s, saveOptions));
    public void Save(Stream stream, OoxmlSaveOptions saveOptions) =>
        Write(stream, saveOptions.SaveFormat, new PdfSaveOptions(), saveOptions.MemoryOptimization, saveOptions.TempFolder);

    /// <summary>With memory optimisation the output is put together in a temporary file (in the temp folder when it exists).</summary>
    private void Write(Stream stream, SaveFormat format, PdfSaveOptions pdf, bool spool, string tempFolder)
    {
        if (!spool)
        {
            WriteTo(stream, format, pdf);
            return;
        }
        var folder = !string.IsNullOrEmpty(tempFolder) && Directory.Exists(tempFolder) ? tempFolder : Path.GetTempPath();
        using var temp = new FileStream(Path.Combine(folder, Path.GetRandomFileName()), FileMode.CreateNew, FileAccess.ReadWrite,
            FileShare.None, 81920, FileOptions.DeleteOnClose);
        WriteTo(temp, format, pdf);
        temp.Position = 0;
        temp.CopyTo(stream);
    }

    private void WriteTo(Stream stream, SaveFormat format, PdfSaveOptions pdf)
    {
        if (format == SaveFormat.Pdf)
            WordLayout.SavePdf(this, stream, pdf);
        else if (format == SaveFormat.Odt)
            WordLayout.SaveOdt(this, stream);
        else if (format == SaveFormat.Rtf)
            WordLayout.SaveRtf(this, stream);
        else
        {
            // Any format other than PDF, ODT and RTF is written as the DOCX package in this stub,
            // so asking for DOC or HTML still gives DOCX bytes, where Aspose.Words writes the
            // format asked for.
            using var copy = new MemoryStream();
            Package.Clone(copy).Dispose();
            stream.Write(copy.ToArray());
        }
    }
}

public class Range
{
    private readonly Document _document;
    private readonly Func<IEnumerable<OpenXmlElement>> _roots;

    internal Range(Document document, Func<IEnumerable<OpenXmlElement>> roots)
    {
        _document = document;
        _roots = roots;
    }

    public BookmarkCollection Bookmarks => new(_document, _roots);
}

/// <summary>The bookmarks in document order, read afresh at each call, so it follows the document's changes.</summary>
public class BookmarkCollection : IEnumerable<Bookmark>
{
    private readonly Document _document;
    private readonly Func<IEnumerable<OpenXmlElement>> _roots;

    internal BookmarkCollection(Document document, Func<IEnumerable<OpenXmlElement>> roots)
    {
        _document = document;
        _roots = roots;
    }

    private List<W.BookmarkStart> Starts() => _roots().SelectMany(r => r.Descendants<W.BookmarkStart>()).ToList();

    /// <summary>By the exact name, else ignoring case.</summary>
    internal static W.BookmarkStart Find(IEnumerable<OpenXmlElement> roots, string name)
    {
        var starts = roots.SelectMany(r => r.Descendants<W.BookmarkStart>()).ToList();
        return starts.FirstOrDefault(s => s.Name?.Value == name)
               ?? starts.FirstOrDefault(s => string.Equals(s.Name?.Value, name, StringComparison.OrdinalIgnoreCase));
    }

    public int Count => Starts().Count;
    public Bookmark this[int index] => new(_document, Starts()[index]);
    public Bookmark this[string bookmarkName] => Find(_roots(), bookmarkName) is { } start ? new Bookmark(_document, start) : null;

    /// <summary>Takes the bookmark out; what it held stays.</summary>
    public void Remove(string bookmarkName)
    {
        if (Find(_roots(), bookmarkName) is { } start)
        {
            WordEdit.EndOf(start)?.Remove();
            start.Remove();
        }
    }

    public IEnumerator<Bookmark> GetEnumerator() => Starts().Select(s => new Bookmark(_document, s)).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Bookmark
{
    private readonly Document _document;
    private readonly W.BookmarkStart _start;

    internal Bookmark(Document document, W.BookmarkStart start)
    {
        _document = document;
        _start = start;
    }

    public string Name => _start.Name?.Value ?? "";

    /// <summary>Replaces what lies between the start and the end with one run in the formatting of the first run replaced.</summary>
    public string Text { set => WordEdit.SetBookmarkText(_start, value); }

    public BookmarkStart BookmarkStart => new(_document, _start);
}

/// <summary>The document variables (w:docVars in the settings part); names are matched ignoring case.</summary>
public class VariableCollection : IEnumerable<KeyValuePair<string, string>>
{
    private readonly Document _document;

    internal VariableCollection(Document document) => _document = document;

    private W.DocumentVariables Variables(bool create)
    {
        var settings = _document.Settings(create);
        var variables = settings?.GetFirstChild<W.DocumentVariables>();
        if (variables == null && create)
            settings.AddChild(variables = new W.DocumentVariables(), false);
        return variables;
    }

    public void Add(string name, string value) => this[name] = value;

    public string this[string name]
    {
        set
        {
            var variables = Variables(true);
            var variable = variables.Elements<W.DocumentVariable>()
                .FirstOrDefault(v => string.Equals(v.Name?.Value, name, StringComparison.OrdinalIgnoreCase));
            if (variable == null)
                variables.Append(variable = new W.DocumentVariable { Name = name });
            variable.Val = value ?? "";
        }
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() =>
        (Variables(false)?.Elements<W.DocumentVariable>() ?? [])
        .Select(v => new KeyValuePair<string, string>(v.Name?.Value, v.Val?.Value)).ToList().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>The body split at each section break (a paragraph's sectPr, then the body's own).</summary>
public class SectionCollection : IEnumerable
{
    private readonly Document _document;

    internal SectionCollection(Document document) => _document = document;

    /// <summary>
    /// This stub offers only enumeration, while the SectionCollection of Aspose.Words also has
    /// Count and an indexer.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        var sections = new List<Section>();
        var part = new List<OpenXmlElement>();
        foreach (var element in _document.Body.ChildElements)
        {
            if (element is W.SectionProperties last)
            {
                sections.Add(new Section(_document, part, last));
                part = new();
                continue;
            }
            part.Add(element);
            if (element is W.Paragraph { ParagraphProperties.SectionProperties: { } properties })
            {
                sections.Add(new Section(_document, part, properties));
                part = new();
            }
        }
        if (part.Count > 0)
            sections.Add(new Section(_document, part, null));
        return sections.GetEnumerator();
    }
}

public class Section
{
    internal Section(Document document, List<OpenXmlElement> elements, W.SectionProperties properties)
    {
        Body = new Body((type, deep) => Node.Find(document, elements, type, deep, true));
        HeadersFooters = new HeaderFooterCollection(document, properties);
    }

    public Body Body { get; }
    public HeaderFooterCollection HeadersFooters { get; }
}

public class Body
{
    private readonly Func<NodeType, bool, NodeCollection> _find;

    internal Body(Func<NodeType, bool, NodeCollection> find) => _find = find;

    public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => _find(nodeType, isDeep);
}

/// <summary>The headers and footers the section's sectPr names.</summary>
public class HeaderFooterCollection : IEnumerable
{
    private readonly Document _document;
    private readonly W.SectionProperties _properties;

    internal HeaderFooterCollection(Document document, W.SectionProperties properties)
    {
        _document = document;
        _properties = properties;
    }

    public IEnumerator GetEnumerator() =>
        (_properties?.Elements<W.HeaderFooterReferenceType>() ?? [])
        .Select(r => r.Id?.Value is { } id && _document.Main.TryGetPartById(id, out var part) ? part.RootElement : null)
        .Where(root => root != null).Select(root => new HeaderFooter((type, deep) => Node.Find(_document, [root], type, deep, false)))
        .ToList().GetEnumerator();
}

public class HeaderFooter
{
    private readonly Func<NodeType, bool, NodeCollection> _find;

    internal HeaderFooter(Func<NodeType, bool, NodeCollection> find) => _find = find;

    public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => _find(nodeType, isDeep);
}

public class NodeCollection : IEnumerable<Node>
{
    private readonly List<Node> _nodes;

    /// <summary>
    /// The nodes are copied into a list when the collection is made, so later changes to the
    /// document do not show. The NodeCollection of Aspose.Words is live and follows them.
    /// </summary>
    internal NodeCollection(IEnumerable<Node> nodes) => _nodes = nodes.ToList();

    public IEnumerator<Node> GetEnumerator() => _nodes.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
