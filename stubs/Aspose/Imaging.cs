// Stand-in for the commercial Aspose.Imaging library (skeleton; filled in by the stand-in issues).
using System.Collections;

namespace Aspose.Imaging
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Imaging", licenseName);
    }
}

namespace Aspose.Imaging
{
    public abstract class Image : IDisposable
    {
        public static Image Load(string filePath) => throw new NotImplementedException();
        public static Image Load(Stream stream) => throw new NotImplementedException();
        public int Width { get; set; }
        public int Height { get; set; }
        public void Resize(int newWidth, int newHeight, ResizeType resizeType) => throw new NotImplementedException();
        public void Save(string filePath, Aspose.Imaging.ImageOptions.PdfOptions options) => throw new NotImplementedException();
        public void Save(Stream stream, Aspose.Imaging.ImageOptions.PdfOptions options) => throw new NotImplementedException();
        public void Dispose() { }
    }
}

namespace Aspose.Imaging
{
    public struct SizeF
    {
        public SizeF(float width, float height) { throw new NotImplementedException(); }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}

namespace Aspose.Imaging
{
    public enum ResizeType
    {
        HighQualityResample,
    }
}

namespace Aspose.Imaging
{
    public enum PdfComplianceVersion
    {
        PdfA1a,
    }
}

namespace Aspose.Imaging.FileFormats.Tiff
{
    public class TiffImage : Aspose.Imaging.Image
    {
        public TiffFrame[] Frames { get; set; }
    }
}

namespace Aspose.Imaging.FileFormats.Tiff
{
    public class TiffFrame : Aspose.Imaging.Image
    {
    }
}

namespace Aspose.Imaging.FileFormats.Pdf
{
    public class PdfCoreOptions
    {
        public PdfCoreOptions() { }
        public int JpegQuality { get; set; }
        public PdfImageCompressionOptions Compression { get; set; }
        public Aspose.Imaging.PdfComplianceVersion PdfCompliance { get; set; }
    }
}

namespace Aspose.Imaging.FileFormats.Pdf
{
    public class PdfDocumentInfo
    {
        public PdfDocumentInfo() { }
    }
}

namespace Aspose.Imaging.FileFormats.Pdf
{
    public enum PdfImageCompressionOptions
    {
        Jpeg,
    }
}

namespace Aspose.Imaging.ImageOptions
{
    public class PdfOptions
    {
        public PdfOptions() { }
        public Aspose.Imaging.SizeF PageSize { get; set; }
        public Aspose.Imaging.FileFormats.Pdf.PdfCoreOptions PdfCoreOptions { get; set; }
        public Aspose.Imaging.FileFormats.Pdf.PdfDocumentInfo PdfDocumentInfo { get; set; }
    }
}
