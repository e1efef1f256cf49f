// Stand-in for the commercial Aspose.Cells library (skeleton; filled in by the stand-in issues).
using System.Collections;

namespace Aspose.Cells
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Cells", licenseName);
    }
}

namespace Aspose.Cells
{
    public class Workbook : IDisposable
    {
        public Workbook(string file) { }
        public Workbook(Stream stream) { }
        public Workbook(string file, LoadOptions loadOptions) { }
        public Workbook(Stream stream, LoadOptions loadOptions) { }
        public Workbook(string file, HtmlLoadOptions loadOptions) { }
        public Workbook(Stream stream, HtmlLoadOptions loadOptions) { }
        public WorksheetCollection Worksheets { get; set; }
        public void Save(string fileName) => throw new NotImplementedException();
        public void Save(string fileName, SaveFormat saveFormat) => throw new NotImplementedException();
        public void Save(Stream stream, SaveFormat saveFormat) => throw new NotImplementedException();
        public void Save(string fileName, PdfSaveOptions saveOptions) => throw new NotImplementedException();
        public void Save(Stream stream, PdfSaveOptions saveOptions) => throw new NotImplementedException();
        public void Dispose() { }
    }
}

namespace Aspose.Cells
{
    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        public IEnumerator<Worksheet> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Cells
{
    public class Worksheet
    {
        public PageSetup PageSetup { get; set; }
        public void AutoFitColumns() => throw new NotImplementedException();
    }
}

namespace Aspose.Cells
{
    public class PageSetup
    {
        public int Zoom { get; set; }
        public int FitToPagesTall { get; set; }
        public int FitToPagesWide { get; set; }
    }
}

namespace Aspose.Cells
{
    public class PdfSaveOptions
    {
        public PdfSaveOptions() { }
        public Aspose.Cells.Rendering.PdfCompliance Compliance { get; set; }
        public void SetImageResample(int desiredPPI, int jpegQuality) => throw new NotImplementedException();
    }
}

namespace Aspose.Cells
{
    public class LoadOptions
    {
        public LoadOptions(LoadFormat loadFormat) { }
        public MemorySetting MemorySetting { get; set; }
        public bool ParsingFormulaOnOpen { get; set; }
    }
}

namespace Aspose.Cells
{
    public class HtmlLoadOptions
    {
        public HtmlLoadOptions() { }
    }
}

namespace Aspose.Cells
{
    public enum SaveFormat
    {
        Ods,
        Xlsx,
    }
}

namespace Aspose.Cells
{
    public enum LoadFormat
    {
        Excel97To2003,
    }
}

namespace Aspose.Cells
{
    public enum MemorySetting
    {
        MemoryPreference,
    }
}

namespace Aspose.Cells.Rendering
{
    public class ImageOrPrintOptions
    {
        public ImageOrPrintOptions() { }
    }
}

namespace Aspose.Cells.Rendering
{
    public class WorkbookPrintingPreview
    {
        public WorkbookPrintingPreview(Aspose.Cells.Workbook workbook, ImageOrPrintOptions options) { }
        public int EvaluatedPageCount { get; set; }
    }
}

namespace Aspose.Cells.Rendering
{
    public enum PdfCompliance
    {
        PdfA1b,
    }
}
