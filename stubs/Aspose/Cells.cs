// Stand-in for the commercial Aspose.Cells library: its licence, options and enums. The workbook (over NPOI) is in
// Cells/; saving as PDF is a plain renderer of the cells' text (StandIn.PlainPdf).
namespace Aspose.Cells
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Cells", licenseName);
    }

    public class PdfSaveOptions
    {
        /// <summary>The PDF/A-1 conformance level the PDF is marked with, or null.</summary>
        internal string PdfAConformance;
        internal int ImageResolution, ImageQuality;

        public PdfSaveOptions() { }
        public Aspose.Cells.Rendering.PdfCompliance Compliance
        {
            set => PdfAConformance = value == Rendering.PdfCompliance.PdfA1b ? "B" : null;
        }

        /// <summary>Kept as the quality of images in the PDF (the plain renderer draws the cells' text only).</summary>
        public void SetImageResample(int desiredPPI, int jpegQuality) => (ImageResolution, ImageQuality) = (desiredPPI, jpegQuality);
    }

    public class LoadOptions
    {
        internal readonly LoadFormat Format;
        internal MemorySetting Memory;
        internal bool EvaluateFormulas;

        public LoadOptions(LoadFormat loadFormat) => Format = loadFormat;
        public MemorySetting MemorySetting { set => Memory = value; }
        /// <summary>True evaluates every formula on load, so the cells hold their results.</summary>
        public bool ParsingFormulaOnOpen { set => EvaluateFormulas = value; }
    }

    /// <summary>Loads each HTML table into a sheet of its own.</summary>
    public class HtmlLoadOptions
    {
        public HtmlLoadOptions() { }
    }

    public enum SaveFormat { Ods, Xlsx }

    public enum LoadFormat { Excel97To2003 }

    public enum MemorySetting { MemoryPreference }
}

namespace Aspose.Cells.Rendering
{
    public class ImageOrPrintOptions
    {
        public ImageOrPrintOptions() { }
    }

    /// <summary>The pages the workbook would print to: the same plain layout as its PDF save.</summary>
    public class WorkbookPrintingPreview
    {
        public WorkbookPrintingPreview(Aspose.Cells.Workbook workbook, ImageOrPrintOptions options) =>
            EvaluatedPageCount = Aspose.Cells.SheetPdf.CountPages(workbook.Book);

        public int EvaluatedPageCount { get; }
    }

    public enum PdfCompliance { PdfA1b }
}
