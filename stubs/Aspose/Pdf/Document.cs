// Stand-in for the commercial Aspose.Pdf library: the document model over PDFsharp. A Document holds its PDF's bytes and
// re-opens them with PDFsharp for each change (a PDFsharp document can be saved only once); Info, the XMP packet and the
// version are kept beside the bytes and written on every save. New pages (Pages.Add with HtmlFragments, or an HTML
// load) are laid out by the plain renderer of StandIn/PlainPdf.cs.
using System.Collections;
using System.Text;
using Aspose.StandIn;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        private byte[] _bytes;
        private Stream _source;
        private int _pageCount;
        private int _version = 17;
        private readonly List<Page> _newPages = new();
        private readonly List<Text.TextFragment> _edits = new();

        /// <summary>The XMP properties the document holds; written into every save.</summary>
        internal XmpPacket Xmp = new();

        /// <summary>Counts the commits, so a text fragment knows whether the page it was found on is still as it was.</summary>
        internal int Revision;

        public Document()
        {
            Pages = new PageCollection(this);
            Info = new DocumentInfo();
        }

        public Document(string filename) : this() => Load(File.ReadAllBytes(filename));

        /// <summary>Reads the stream from its current position to its end.</summary>
        public Document(Stream input) : this()
        {
            using var copy = new MemoryStream();
            input.CopyTo(copy);
            _source = input;
            Load(copy.ToArray());
        }

        /// <summary>Lays the HTML's text out on new pages with the plain renderer.</summary>
        public Document(Stream input, HtmlLoadOptions options) : this()
        {
            using var reader = new StreamReader(input, Encoding.UTF8, true, 4096, true);
            var pdf = PlainPdf.Render(HtmlText.Blocks(reader.ReadToEnd()));
            Commit(pdf);
        }

        public PageCollection Pages { get; }
        public DocumentInfo Info { get; }

        /// <summary>"1.4" ... "2.0".</summary>
        public string Version => $"{_version / 10}.{_version % 10}";

        /// <summary>PDF_A_1A when the XMP carries the PDF/A-1a identification, else the version.</summary>
        public PdfFormat PdfFormat =>
            Xmp.Get("pdfaid:part") == "1" && string.Equals(Xmp.Get("pdfaid:conformance"), "A", StringComparison.OrdinalIgnoreCase)
                ? PdfFormat.PDF_A_1A
                : _version switch { 15 => PdfFormat.v_1_5, 16 => PdfFormat.v_1_6, 17 => PdfFormat.v_1_7, >= 20 => PdfFormat.v_2_0, _ => PdfFormat.v_1_4 };

        /// <summary>Checks what a plain stand-in can check of PDF/A-1: the identification, the version, embedded fonts.</summary>
        public bool Validate(PdfFormatConversionOptions options)
        {
            var problems = new List<string>();
            if (options.Format == PdfFormat.PDF_A_1A)
            {
                if (PdfFormat != PdfFormat.PDF_A_1A)
                    problems.Add("XMP metadata: no PDF/A-1a identification (pdfaid:part 1, pdfaid:conformance A).");
                if (_version > 14)
                    problems.Add($"PDF version {Version} is above 1.4, which PDF/A-1 is based on.");
                problems.AddRange(UnembeddedFonts().Select(f => $"Font {f} is not embedded."));
            }
            Log(options.LogStream, problems);
            return problems.Count == 0;
        }

        public bool Convert(PdfFormatConversionOptions options) =>
            ConvertTo(options.Format, options.LogStream, options.FontEmbeddingOptions.UseDefaultSubstitution);

        public bool Convert(Stream outputLog, PdfFormat format, ConvertErrorAction action) => ConvertTo(format, outputLog, false);

        /// <summary>
        /// PDF/A-1a: writes the identification into the XMP and sets version 1.4; fonts that are not embedded cannot be
        /// embedded here, so without default substitution they make the conversion fail. A version: sets it.
        /// </summary>
        private bool ConvertTo(PdfFormat format, Stream log, bool substitute)
        {
            if (format != PdfFormat.PDF_A_1A)
            {
                _version = Format(format);
                Log(log, new[] { $"Version set to {Version}." });
                return true;
            }
            var fonts = UnembeddedFonts();
            if (fonts.Count > 0 && !substitute)
            {
                Log(log, fonts.Select(f => $"Font {f} is not embedded and default substitution is off."));
                return false;
            }
            Log(log, fonts.Select(f => $"Font {f} is not embedded; left to the viewer's default substitution."));
            Xmp.MarkPdfA(1, "A");
            _version = 14;
            return true;
        }

        private static int Format(PdfFormat format) => format switch
        {
            PdfFormat.v_1_5 => 15, PdfFormat.v_1_6 => 16, PdfFormat.v_1_7 => 17, PdfFormat.v_2_0 => 20, _ => 14
        };

        private static void Log(Stream log, IEnumerable<string> lines)
        {
            if (log == null)
                return;
            using var writer = new StreamWriter(log, new UTF8Encoding(false), 1024, true);
            foreach (var line in lines)
                writer.WriteLine(line);
        }

        /// <summary>The names of the fonts on the pages that carry no font program.</summary>
        private List<string> UnembeddedFonts()
        {
            var names = new List<string>();
            if (Bytes == null)
                return names;
            using var pdf = Open(PdfDocumentOpenMode.Import);
            foreach (var page in pdf.Pages)
            {
                var fonts = page.Resources.Elements.GetDictionary("/Font");
                foreach (var key in fonts?.Elements.Keys ?? Enumerable.Empty<string>())
                {
                    var font = fonts.Elements.GetDictionary(key);
                    if (font == null || font.Elements.GetName("/Subtype") == "/Type3")
                        continue;
                    var descendant = font.Elements.GetArray("/DescendantFonts")?.Elements.GetDictionary(0) ?? font;
                    var descriptor = descendant.Elements.GetDictionary("/FontDescriptor");
                    if (descriptor == null || !new[] { "/FontFile", "/FontFile2", "/FontFile3" }.Any(descriptor.Elements.ContainsKey))
                        names.Add(font.Elements.GetName("/BaseFont").TrimStart('/'));
                }
            }
            return names.Distinct().ToList();
        }

        /// <summary>Drops the XMP packet: a later save writes an empty one, unless properties are added again.</summary>
        public void RemoveMetadata() => Xmp.Properties.Clear();

        /// <summary>Writes the PDF to the file (also the one it was opened from).</summary>
        public void Save(string outputFileName) => File.WriteAllBytes(outputFileName, Saved());

        /// <summary>
        /// Writes the PDF at the stream's position; into the stream it was loaded from, the PDF replaces what it held.
        /// </summary>
        public void Save(Stream outputStream)
        {
            var bytes = Saved();
            if (ReferenceEquals(outputStream, _source) && outputStream.CanSeek)
            {
                outputStream.Position = 0;
                outputStream.SetLength(0);
            }
            outputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose() { }

        /// <summary>The PDF as a save writes it.</summary>
        internal byte[] Saved()
        {
            Flush();
            var pdf = _bytes == null ? PlainPdf.Render(Array.Empty<StandIn.TextBlock>()) : Open(PdfDocumentOpenMode.Modify);
            Commit(pdf);
            return _bytes;
        }

        private void Load(byte[] bytes)
        {
            _bytes = bytes;
            using var pdf = Open(PdfDocumentOpenMode.Import);
            _pageCount = pdf.PageCount;
            _version = pdf.Version;
            Xmp = XmpPacket.Read(pdf);
            foreach (var (key, element) in pdf.Info.Elements)
            {
                var item = element is PdfSharp.Pdf.Advanced.PdfReference reference ? reference.Value : element;
                Info.Set(key.TrimStart('/'), item is PdfString s ? s.Value : item?.ToString());
            }
        }

        /// <summary>The PDF's bytes with every pending page and text change applied; null while it has no pages.</summary>
        internal byte[] Bytes
        {
            get
            {
                Flush();
                return _bytes;
            }
        }

        internal int PageCount => _pageCount + _newPages.Count;

        internal PdfDocument Open(PdfDocumentOpenMode mode) => PdfReader.Open(new MemoryStream(_bytes), mode);

        internal void AddNewPage(Page page) => _newPages.Add(page);

        internal void AddEdit(Text.TextFragment fragment)
        {
            if (!_edits.Contains(fragment))
                _edits.Add(fragment);
        }

        /// <summary>Appends copies of the other document's pages.</summary>
        internal void Append(Document other)
        {
            var source = other.Bytes;
            if (source == null)
                return;
            Flush();
            var pdf = _bytes == null ? new PdfDocument() : Open(PdfDocumentOpenMode.Modify);
            using (var import = PdfReader.Open(new MemoryStream(source), PdfDocumentOpenMode.Import))
            {
                foreach (var page in import.Pages)
                    pdf.AddPage(page);
            }
            Commit(pdf);
        }

        private void Flush()
        {
            if (_newPages.Count == 0 && _edits.Count == 0)
                return;
            var pdf = _bytes == null ? new PdfDocument() : Open(PdfDocumentOpenMode.Modify);
            if (_edits.Count > 0)
                Text.TextEdit.Apply(pdf, _edits.Where(e => e.Revision == Revision).ToList());
            _edits.Clear();
            foreach (var page in _newPages)
                PlainPdf.RenderInto(pdf, page.Paragraphs.Fragments.SelectMany(f => HtmlText.Blocks(f.Html)), page.PageInfo.Layout);
            _newPages.Clear();
            Commit(pdf);
        }

        /// <summary>Saves the PDFsharp document (with this document's Info, version and XMP) as the document's bytes.</summary>
        private void Commit(PdfDocument pdf)
        {
            pdf.Version = _version;
            pdf.Info.Elements.Clear();
            foreach (var (key, value) in Info)
                pdf.Info.Elements.SetString("/" + key, value ?? "");
            _pageCount = pdf.PageCount;
            using var output = new MemoryStream();
            XmpPacket.Save(pdf, output, Xmp);
            pdf.Dispose();
            _bytes = output.ToArray();
            Revision++;
        }
    }

    public class PageCollection
    {
        private readonly Document _document;

        internal PageCollection(Document document) => _document = document;

        internal Document Document => _document;

        public int Count => _document.PageCount;

        /// <summary>A new page at the end; its paragraphs are laid out (over as many pages as they need) when the document is next used.</summary>
        public Page Add()
        {
            var page = new Page(Count + 1);
            _document.AddNewPage(page);
            return page;
        }

        /// <summary>Appends copies of the pages of the collection's document.</summary>
        public void Add(PageCollection pages) => _document.Append(pages._document);

        /// <summary>Searches every page: the absorber's TextFragments hold the matches.</summary>
        public void Accept(Aspose.Pdf.Text.TextFragmentAbsorber visitor) => visitor.Search(_document);
    }

    public class Page
    {
        internal Page(int number) => Number = number;

        public int Number { get; }
        public PageInfo PageInfo { get; } = new();
        public Paragraphs Paragraphs { get; } = new();
    }

    public class PageInfo
    {
        internal PageLayout Layout { get; } = new();

        public MarginInfo Margin
        {
            set
            {
                Layout.Left = value.Left;
                Layout.Bottom = value.Bottom;
                Layout.Right = value.Right;
                Layout.Top = value.Top;
            }
        }
    }

    public class MarginInfo
    {
        internal readonly double Left, Bottom, Right, Top;

        public MarginInfo(double left, double bottom, double right, double top)
        {
            Left = left;
            Bottom = bottom;
            Right = right;
            Top = top;
        }
    }

    public class Paragraphs
    {
        internal List<HtmlFragment> Fragments { get; } = new();

        public void Add(HtmlFragment paragraph) => Fragments.Add(paragraph);
    }

    public class HtmlFragment
    {
        internal string Html { get; }

        public HtmlFragment(string text) => Html = text;
    }

    public class HtmlLoadOptions
    {
        public HtmlLoadOptions() { }
    }

    /// <summary>The document information entries (keys without the leading slash), in order.</summary>
    public class DocumentInfo : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _entries = new();

        /// <summary>Adds the entry, or replaces the value of an entry with that key.</summary>
        public void Add(string key, string value) => Set(key, value);

        internal void Set(string key, string value)
        {
            var index = _entries.FindIndex(e => e.Key == key);
            if (index >= 0)
                _entries[index] = new(key, value);
            else
                _entries.Add(new(key, value));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _entries.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Rectangle
    {
        internal Rectangle(double ury) => URY = ury;

        public double URY { get; }
    }

    public class PageSize
    {
        private PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public static PageSize A4 { get; } = new(595, 842);
        public float Width { get; }
        public float Height { get; }
    }

    public class PdfFormatConversionOptions
    {
        internal PdfFormat Format { get; }

        public PdfFormatConversionOptions(PdfFormat format) => Format = format;

        public ConvertErrorAction ErrorAction { internal get; set; }
        public Stream LogStream { internal get; set; }
        public FontEmbeddingOptions FontEmbeddingOptions { get; } = new();
    }

    public class FontEmbeddingOptions
    {
        public bool UseDefaultSubstitution { internal get; set; }
    }

    public enum PdfFormat
    {
        v_1_4,
        v_1_5,
        v_1_6,
        v_1_7,
        v_2_0,
        PDF_A_1A,
    }

    public enum ConvertErrorAction
    {
        Delete,
    }
}
