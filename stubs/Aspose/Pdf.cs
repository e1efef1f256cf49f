// Stand-in for the commercial Aspose.Pdf library (skeleton; filled in by the stand-in issues).
using System.Collections;

namespace Aspose.Pdf
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Pdf", licenseName);
    }
}

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        public Document() { }
        public Document(string filename) { }
        public Document(Stream input) { }
        public Document(Stream input, HtmlLoadOptions options) { }
        public PageCollection Pages { get; set; }
        public DocumentInfo Info { get; set; }
        public string Version { get; set; }
        public PdfFormat PdfFormat { get; set; }
        public bool Validate(PdfFormatConversionOptions options) => throw new NotImplementedException();
        public bool Convert(PdfFormatConversionOptions options) => throw new NotImplementedException();
        public bool Convert(Stream outputLog, PdfFormat format, ConvertErrorAction action) => throw new NotImplementedException();
        public void RemoveMetadata() => throw new NotImplementedException();
        public void Save(string outputFileName) => throw new NotImplementedException();
        public void Save(Stream outputStream) => throw new NotImplementedException();
        public void Dispose() { }
    }
}

namespace Aspose.Pdf
{
    public class PageCollection
    {
        public int Count { get; set; }
        public Page Add() => throw new NotImplementedException();
        public void Add(PageCollection pages) => throw new NotImplementedException();
        public void Accept(Aspose.Pdf.Text.TextFragmentAbsorber visitor) => throw new NotImplementedException();
    }
}

namespace Aspose.Pdf
{
    public class Page
    {
        public int Number { get; set; }
        public PageInfo PageInfo { get; set; }
        public Paragraphs Paragraphs { get; set; }
    }
}

namespace Aspose.Pdf
{
    public class PageInfo
    {
        public MarginInfo Margin { get; set; }
    }
}

namespace Aspose.Pdf
{
    public class MarginInfo
    {
        public MarginInfo(double left, double bottom, double right, double top) { }
    }
}

namespace Aspose.Pdf
{
    public class Paragraphs
    {
        public void Add(HtmlFragment paragraph) => throw new NotImplementedException();
    }
}

namespace Aspose.Pdf
{
    public class HtmlFragment
    {
        public HtmlFragment(string text) { }
    }
}

namespace Aspose.Pdf
{
    public class HtmlLoadOptions
    {
        public HtmlLoadOptions() { }
    }
}

namespace Aspose.Pdf
{
    public class DocumentInfo : IEnumerable<KeyValuePair<string, string>>
    {
        public void Add(string key, string value) => throw new NotImplementedException();
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Pdf
{
    public class Rectangle
    {
        public double URY { get; set; }
    }
}

namespace Aspose.Pdf
{
    public class PageSize
    {
        private PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>A4 in points (1/72 inch): 595 x 842.</summary>
        public static PageSize A4 { get; } = new(595, 842);
        public float Width { get; }
        public float Height { get; }
    }
}

namespace Aspose.Pdf
{
    public class PdfFormatConversionOptions
    {
        public PdfFormatConversionOptions(PdfFormat format) { }
        public ConvertErrorAction ErrorAction { get; set; }
        public Stream LogStream { get; set; }
        public FontEmbeddingOptions FontEmbeddingOptions { get; set; }
    }
}

namespace Aspose.Pdf
{
    public class FontEmbeddingOptions
    {
        public bool UseDefaultSubstitution { get; set; }
    }
}

namespace Aspose.Pdf
{
    public enum PdfFormat
    {
        v_1_4,
        v_1_5,
        v_1_6,
        v_1_7,
        v_2_0,
        PDF_A_1A,
    }
}

namespace Aspose.Pdf
{
    public enum ConvertErrorAction
    {
        Delete,
    }
}

namespace Aspose.Pdf.Text
{
    public class TextFragmentAbsorber
    {
        public TextFragmentAbsorber(string phrase) { }
        public TextSearchOptions TextSearchOptions { get; set; }
        public TextFragmentCollection TextFragments { get; set; }
    }
}

namespace Aspose.Pdf.Text
{
    public class TextSearchOptions
    {
        public TextSearchOptions(bool isRegularExpressionUsed) { }
    }
}

namespace Aspose.Pdf.Text
{
    public class TextFragmentCollection : IEnumerable<TextFragment>
    {
        public IEnumerator<TextFragment> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Pdf.Text
{
    public class TextFragment
    {
        public string Text { get; set; }
        public TextFragmentState TextState { get; set; }
        public Aspose.Pdf.Page Page { get; set; }
        public Position Position { get; set; }
        public Aspose.Pdf.Rectangle Rectangle { get; set; }
    }
}

namespace Aspose.Pdf.Text
{
    public class TextFragmentState
    {
        public bool Invisible { get; set; }
    }
}

namespace Aspose.Pdf.Text
{
    public class Position
    {
        public double XIndent { get; set; }
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfFileSignature : IDisposable
    {
        public PdfFileSignature() { }
        public void BindPdf(string inputFile) => throw new NotImplementedException();
        public IList<string> GetSignNames(bool onlyActive) => throw new NotImplementedException();
        public void RemoveSignature(string signName) => throw new NotImplementedException();
        public void Save(string outputFile) => throw new NotImplementedException();
        public void Dispose() { }
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfXmpMetadata : IEnumerable<KeyValuePair<string, XmpValue>>
    {
        public PdfXmpMetadata() { }
        public void BindPdf(Aspose.Pdf.Document srcDoc) => throw new NotImplementedException();
        public string GetNamespaceURIByPrefix(string prefix) => throw new NotImplementedException();
        public void RegisterNamespaceURI(string prefix, string namespaceURI) => throw new NotImplementedException();
        public void Add(string key, XmpValue value) => throw new NotImplementedException();
        public void Close() => throw new NotImplementedException();
        public IEnumerator<KeyValuePair<string, XmpValue>> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Pdf.Facades
{
    public class XmpValue
    {
    }
}

namespace Aspose.Pdf.Devices
{
    public abstract class DocumentDevice
    {
        public void Process(Aspose.Pdf.Document document, string outputFileName) => throw new NotImplementedException();
        public void Process(Aspose.Pdf.Document document, Stream outputStream) => throw new NotImplementedException();
    }
}

namespace Aspose.Pdf.Devices
{
    public class TiffDevice : DocumentDevice
    {
        public TiffDevice() { }
    }
}
