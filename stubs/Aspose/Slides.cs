// Stand-in for the commercial Aspose.Slides library (skeleton; filled in by the stand-in issues).
using System.Collections;

namespace Aspose.Slides
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Slides", licenseName);
    }
}

namespace Aspose.Slides
{
    public class Presentation
    {
        public Presentation(string file) { }
        public Presentation(Stream stream) { }
        public void Save(string fname, Aspose.Slides.Export.SaveFormat format, Aspose.Slides.Export.PdfOptions options) => throw new NotImplementedException();
        public void Save(Stream stream, Aspose.Slides.Export.SaveFormat format, Aspose.Slides.Export.PdfOptions options) => throw new NotImplementedException();
    }
}

namespace Aspose.Slides.Export
{
    public class PdfOptions
    {
        public PdfOptions() { }
        public byte JpegQuality { get; set; }
        public PdfCompliance Compliance { get; set; }
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Pdf,
    }
}

namespace Aspose.Slides.Export
{
    public enum PdfCompliance
    {
        PdfA1a,
    }
}
