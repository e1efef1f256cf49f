// Stand-in for the commercial Aspose.Words library: the licence check, the options and the small types. The document
// model lives in Words/*.cs (DocumentFormat.OpenXml underneath); saving as PDF renders plainly (StandIn/PlainPdf.cs).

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
    public static class ConvertUtil
    {
        public static double MillimeterToPoint(double millimeters) => millimeters * 72 / 25.4;
    }

    public static class ControlChar
    {
        /// <summary>A line break inside a paragraph (written as w:br).</summary>
        public static string LineBreak => "\v";
    }

    public enum SaveFormat { Docx, Odt, Pdf, Rtf }

    /// <summary>0 (no member) is "find out from the content".</summary>
    public enum LoadFormat { Html = 1 }

    public enum NodeType { Run, Paragraph }

    public enum ParagraphAlignment { Left, Right, Center }

    /// <summary>0 (no member) is "auto": no height is written; 1 is "at least".</summary>
    public enum HeightRule { Exactly = 2 }

    /// <summary>Any other value draws single lines.</summary>
    public enum LineStyle { None }

    // The values of these are kept as their index in the stand-in's tables of OOXML values (Font.cs); 0 is the default.
    public enum Underline { }
    public enum TextEffect { }
    public enum StyleIdentifier { }
    public enum EmphasisMark { }
}

namespace Aspose.Words.Themes
{
    /// <summary>1 major, 2 minor.</summary>
    public enum ThemeFont { }

    public enum ThemeColor { None }
}

namespace Aspose.Words.Tables
{
    public class RowFormat
    {
        internal RowFormat() { }
        public Aspose.Words.HeightRule HeightRule { get; set; }
        public double Height { get; set; }
    }

    public class PreferredWidth
    {
        internal double Percent;
        public static PreferredWidth FromPercent(double percent) => new() { Percent = percent };
    }

    public enum CellVerticalAlignment { Top }
}

namespace Aspose.Words.Saving
{
    public class PdfSaveOptions
    {
        public PdfSaveOptions() { }
        public int JpegQuality { internal get; set; }
        public PdfImageCompression ImageCompression { internal get; set; }
        public PdfCompliance Compliance { internal get; set; }
        /// <summary>The output is put together in a temporary file (in TempFolder) instead of in memory.</summary>
        public bool MemoryOptimization { get; set; }
        public string TempFolder { get; set; }
        /// <summary>Content streams compressed at the best level PDFsharp has.</summary>
        public bool OptimizeOutput { internal get; set; }
    }

    public class OoxmlSaveOptions
    {
        public OoxmlSaveOptions(Aspose.Words.SaveFormat saveFormat) => SaveFormat = saveFormat;
        internal Aspose.Words.SaveFormat SaveFormat { get; }
        public bool MemoryOptimization { internal get; set; }
        public string TempFolder { internal get; set; }
    }

    /// <summary>0 (no member) keeps images as they are.</summary>
    public enum PdfImageCompression { Jpeg = 1 }

    /// <summary>0 (no member) is a plain PDF.</summary>
    public enum PdfCompliance { PdfA1a = 1 }
}

namespace Aspose.Words.Drawing
{
    /// <summary>0 (no member) is inline with the text.</summary>
    public enum WrapType { None = 3, Square = 1 }
}

namespace Aspose.Words.Loading
{
    public class LoadOptions
    {
        public LoadOptions() { }
        public Aspose.Words.LoadFormat LoadFormat { internal get; set; }
    }
}
