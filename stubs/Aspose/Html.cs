// Stand-in for the commercial Aspose.Html library (skeleton; filled in by the stand-in issues).
using System.Collections;

namespace Aspose.Html
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Html", licenseName);
    }
}

namespace Aspose.Html
{
    public class HTMLDocument
    {
        public HTMLDocument(string address) { }
    }
}

namespace Aspose.Html.Saving
{
    public class PdfSaveOptions
    {
        public PdfSaveOptions() { }
        public int JpegQuality { get; set; }
    }
}

namespace Aspose.Html.Converters
{
    public static class Converter
    {
        public static void ConvertHTML(Aspose.Html.HTMLDocument document, Aspose.Html.Saving.PdfSaveOptions options, string outputPath) => throw new NotImplementedException();
    }
}
