// Stand-in for the commercial Aspose.Words library (skeleton; filled in by the stand-in issues).
using System.Collections;

namespace Aspose.Words
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Words", licenseName);
    }
}

namespace Aspose.Words
{
    public class Document
    {
        public Document() { }
        public Document(string fileName) { }
        public Document(Stream stream) { }
        public Document(string fileName, Aspose.Words.Loading.LoadOptions loadOptions) { }
        public Range Range { get; set; }
        public bool TrackRevisions { get; set; }
        public VariableCollection Variables { get; set; }
        public SectionCollection Sections { get; set; }
        public void RemoveAllChildren() => throw new NotImplementedException();
        public void Save(string fileName, SaveFormat saveFormat) => throw new NotImplementedException();
        public void Save(Stream stream, SaveFormat saveFormat) => throw new NotImplementedException();
        public void Save(string fileName, Aspose.Words.Saving.PdfSaveOptions saveOptions) => throw new NotImplementedException();
        public void Save(Stream stream, Aspose.Words.Saving.PdfSaveOptions saveOptions) => throw new NotImplementedException();
        public void Save(string fileName, Aspose.Words.Saving.OoxmlSaveOptions saveOptions) => throw new NotImplementedException();
        public void Save(Stream stream, Aspose.Words.Saving.OoxmlSaveOptions saveOptions) => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public class DocumentBuilder
    {
        public DocumentBuilder(Document doc) { }
        public Node CurrentNode { get; set; }
        public Font Font { get; set; }
        public Aspose.Words.Tables.RowFormat RowFormat { get; set; }
        public bool MoveToBookmark(string bookmarkName) => throw new NotImplementedException();
        public Aspose.Words.Tables.Table StartTable() => throw new NotImplementedException();
        public Aspose.Words.Tables.Cell InsertCell() => throw new NotImplementedException();
        public void EndRow() => throw new NotImplementedException();
        public void EndTable() => throw new NotImplementedException();
        public void Write(string text) => throw new NotImplementedException();
        public void InsertHtml(string html) => throw new NotImplementedException();
        public Aspose.Words.Drawing.Shape InsertImage(string fileName) => throw new NotImplementedException();
        public Aspose.Words.Drawing.Shape InsertImage(Stream stream) => throw new NotImplementedException();
        public Aspose.Words.Drawing.Shape InsertImage(string fileName, double width, double height) => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public class Range
    {
        public BookmarkCollection Bookmarks { get; set; }
    }
}

namespace Aspose.Words
{
    public class BookmarkCollection : IEnumerable<Bookmark>
    {
        public int Count { get; set; }
        public Bookmark this[int index] { get => throw new NotImplementedException(); }
        public Bookmark this[string bookmarkName] { get => throw new NotImplementedException(); }
        public void Remove(string bookmarkName) => throw new NotImplementedException();
        public IEnumerator<Bookmark> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Words
{
    public class Bookmark
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public BookmarkStart BookmarkStart { get; set; }
    }
}

namespace Aspose.Words
{
    public class VariableCollection : IEnumerable<KeyValuePair<string, string>>
    {
        public void Add(string name, string value) => throw new NotImplementedException();
        public string this[string name] { set => throw new NotImplementedException(); }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Words
{
    public class SectionCollection : System.Collections.IEnumerable
    {
        public IEnumerator GetEnumerator() => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public class Section
    {
        public Body Body { get; set; }
        public HeaderFooterCollection HeadersFooters { get; set; }
    }
}

namespace Aspose.Words
{
    public class Body
    {
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public class HeaderFooterCollection : System.Collections.IEnumerable
    {
        public IEnumerator GetEnumerator() => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public class HeaderFooter
    {
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public class NodeCollection : IEnumerable<Node>
    {
        public IEnumerator<Node> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Words
{
    public abstract class Node
    {
        public Range Range { get; set; }
        public Node NextSibling { get; set; }
        public Node GetAncestor(NodeType ancestorType) => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public class Paragraph : Node
    {
        public Paragraph(Document doc) { }
        public ParagraphFormat ParagraphFormat { get; set; }
        public Font ParagraphBreakFont { get; set; }
        public void AppendChild(Node newChild) => throw new NotImplementedException();
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep) => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public class Run : Node
    {
        public Run(Document doc) { }
        public string Text { get; set; }
        public Font Font { get; set; }
    }
}

namespace Aspose.Words
{
    public class BookmarkStart : Node
    {
        public BookmarkStart(Document doc, string name) { }
    }
}

namespace Aspose.Words
{
    public class BookmarkEnd : Node
    {
        public BookmarkEnd(Document doc, string name) { }
    }
}

namespace Aspose.Words
{
    public class ParagraphFormat
    {
        public ParagraphAlignment Alignment { get; set; }
        public double LeftIndent { get; set; }
    }
}

namespace Aspose.Words
{
    public class Style
    {
        public Font Font { get; set; }
    }
}

namespace Aspose.Words
{
    public class Font
    {
        public bool Engrave { get; set; }
        public bool SmallCaps { get; set; }
        public bool AllCaps { get; set; }
        public bool Hidden { get; set; }
        public Underline Underline { get; set; }
        public System.Drawing.Color UnderlineColor { get; set; }
        public int Scaling { get; set; }
        public double Spacing { get; set; }
        public double LineSpacing { get; set; }
        public double Position { get; set; }
        public double Kerning { get; set; }
        public System.Drawing.Color HighlightColor { get; set; }
        public bool Subscript { get; set; }
        public TextEffect TextEffect { get; set; }
        public bool Bidi { get; set; }
        public bool ComplexScript { get; set; }
        public bool NoProofing { get; set; }
        public int LocaleId { get; set; }
        public int LocaleIdBi { get; set; }
        public int LocaleIdFarEast { get; set; }
        public string StyleName { get; set; }
        public StyleIdentifier StyleIdentifier { get; set; }
        public bool Superscript { get; set; }
        public EmphasisMark EmphasisMark { get; set; }
        public bool Emboss { get; set; }
        public string Name { get; set; }
        public string NameAscii { get; set; }
        public string NameBi { get; set; }
        public string NameFarEast { get; set; }
        public string NameOther { get; set; }
        public Aspose.Words.Themes.ThemeFont ThemeFont { get; set; }
        public Aspose.Words.Themes.ThemeFont ThemeFontAscii { get; set; }
        public Aspose.Words.Themes.ThemeFont ThemeFontFarEast { get; set; }
        public Aspose.Words.Themes.ThemeFont ThemeFontOther { get; set; }
        public Aspose.Words.Themes.ThemeFont ThemeFontBi { get; set; }
        public double Size { get; set; }
        public bool SnapToGrid { get; set; }
        public double SizeBi { get; set; }
        public bool BoldBi { get; set; }
        public bool Italic { get; set; }
        public bool ItalicBi { get; set; }
        public System.Drawing.Color Color { get; set; }
        public Aspose.Words.Themes.ThemeColor ThemeColor { get; set; }
        public double TintAndShade { get; set; }
        public System.Drawing.Color AutoColor { get; set; }
        public bool StrikeThrough { get; set; }
        public bool DoubleStrikeThrough { get; set; }
        public bool Shadow { get; set; }
        public bool Outline { get; set; }
        public bool Bold { get; set; }
    }
}

namespace Aspose.Words
{
    public static class ConvertUtil
    {
        public static double MillimeterToPoint(double millimeters) => throw new NotImplementedException();
    }
}

namespace Aspose.Words
{
    public static class ControlChar
    {
        public static string LineBreak { get; set; }
    }
}

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Docx,
        Odt,
        Pdf,
        Rtf,
    }
}

namespace Aspose.Words
{
    public enum LoadFormat
    {
        Html,
    }
}

namespace Aspose.Words
{
    public enum NodeType
    {
        Run,
        Paragraph,
    }
}

namespace Aspose.Words
{
    public enum ParagraphAlignment
    {
        Left,
        Right,
        Center,
    }
}

namespace Aspose.Words
{
    public enum HeightRule
    {
        Exactly,
    }
}

namespace Aspose.Words
{
    public enum LineStyle
    {
        None,
    }
}

namespace Aspose.Words
{
    public enum Underline
    {
    }
}

namespace Aspose.Words
{
    public enum TextEffect
    {
    }
}

namespace Aspose.Words
{
    public enum StyleIdentifier
    {
    }
}

namespace Aspose.Words
{
    public enum EmphasisMark
    {
    }
}

namespace Aspose.Words.Themes
{
    public enum ThemeFont
    {
    }
}

namespace Aspose.Words.Themes
{
    public enum ThemeColor
    {
        None,
    }
}

namespace Aspose.Words.Tables
{
    public class Table
    {
        public Table(Aspose.Words.Document doc) { }
        public Aspose.Words.Style Style { get; set; }
        public void SetBorders(Aspose.Words.LineStyle lineStyle, double lineWidth, System.Drawing.Color color) => throw new NotImplementedException();
    }
}

namespace Aspose.Words.Tables
{
    public class Cell
    {
        public CellFormat CellFormat { get; set; }
        public void AppendChild(Aspose.Words.Node newChild) => throw new NotImplementedException();
    }
}

namespace Aspose.Words.Tables
{
    public class CellFormat
    {
        public PreferredWidth PreferredWidth { get; set; }
        public CellVerticalAlignment VerticalAlignment { get; set; }
    }
}

namespace Aspose.Words.Tables
{
    public class RowFormat
    {
        public Aspose.Words.HeightRule HeightRule { get; set; }
        public double Height { get; set; }
    }
}

namespace Aspose.Words.Tables
{
    public class PreferredWidth
    {
        public static PreferredWidth FromPercent(double percent) => throw new NotImplementedException();
    }
}

namespace Aspose.Words.Tables
{
    public enum CellVerticalAlignment
    {
        Top,
    }
}

namespace Aspose.Words.Saving
{
    public class PdfSaveOptions
    {
        public PdfSaveOptions() { }
        public int JpegQuality { get; set; }
        public PdfImageCompression ImageCompression { get; set; }
        public PdfCompliance Compliance { get; set; }
        public bool MemoryOptimization { get; set; }
        public string TempFolder { get; set; }
        public bool OptimizeOutput { get; set; }
    }
}

namespace Aspose.Words.Saving
{
    public class OoxmlSaveOptions
    {
        public OoxmlSaveOptions(Aspose.Words.SaveFormat saveFormat) { }
        public bool MemoryOptimization { get; set; }
        public string TempFolder { get; set; }
    }
}

namespace Aspose.Words.Saving
{
    public enum PdfImageCompression
    {
        Jpeg,
    }
}

namespace Aspose.Words.Saving
{
    public enum PdfCompliance
    {
        PdfA1a,
    }
}

namespace Aspose.Words.Drawing
{
    public class Shape
    {
        public WrapType WrapType { get; set; }
    }
}

namespace Aspose.Words.Drawing
{
    public enum WrapType
    {
        None,
        Square,
    }
}

namespace Aspose.Words.Loading
{
    public class LoadOptions
    {
        public LoadOptions() { }
        public Aspose.Words.LoadFormat LoadFormat { get; set; }
    }
}
