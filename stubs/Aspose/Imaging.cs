// Stand-in for the commercial Aspose.Imaging library: images decoded with SkiaSharp (TIFF directories with LibTiff),
// resized with SkiaSharp and saved as PDF pages with PDFsharp, each image drawn plainly on its own page.
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using LibTiff = BitMiracle.LibTiff.Classic.Tiff;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SkiaSharp;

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
        /// <summary>The decoded pixels (a TIFF image: those of its first frame).</summary>
        internal virtual SKBitmap Bitmap { get; set; }

        /// <summary>The images that become PDF pages: the image itself, or a TIFF's frames.</summary>
        internal virtual IEnumerable<Image> Pages => new[] { this };

        public static Image Load(string filePath)
        {
            using var stream = File.OpenRead(filePath);
            return Load(stream);
        }

        /// <summary>Reads the stream from its position: a TIFF (by its signature) loads as a TiffImage, anything else SkiaSharp decodes as one image.</summary>
        public static Image Load(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            var bytes = data.ToArray();
            if (bytes.Length >= 4 && ((bytes[0] == 'I' && bytes[1] == 'I' && bytes[2] == 42 && bytes[3] == 0)
                                      || (bytes[0] == 'M' && bytes[1] == 'M' && bytes[2] == 0 && bytes[3] == 42)))
                return new FileFormats.Tiff.TiffImage(data);
            using var codec = SKCodec.Create(new MemoryStream(bytes));
            var bitmap = codec == null ? null : SKBitmap.Decode(codec);
            return new RasterImage { Bitmap = bitmap ?? throw new InvalidDataException("The image format is not recognised or the data is damaged.") };
        }

        public int Width => Bitmap.Width;
        public int Height => Bitmap.Height;

        /// <summary>Resamples the pixels (every frame of a TIFF) to the new size.</summary>
        public void Resize(int newWidth, int newHeight, ResizeType resizeType)
        {
            foreach (var page in Pages)
            {
                var resized = page.Bitmap.Resize(new SKImageInfo(Math.Max(1, newWidth), Math.Max(1, newHeight)), SKFilterQuality.High)
                              ?? throw new InvalidOperationException("The image cannot be resized.");
                page.Bitmap.Dispose();
                page.Bitmap = resized;
            }
        }

        public void Save(string filePath, Aspose.Imaging.ImageOptions.PdfOptions options)
        {
            using var stream = File.Create(filePath);
            Save(stream, options);
        }

        /// <summary>
        /// One PDF page per image (per frame of a TIFF) of options.PageSize in points, or of the image's pixel size when none
        /// is set; the image is drawn centred, scaled down only where it is larger than the page.
        /// </summary>
        public void Save(Stream stream, Aspose.Imaging.ImageOptions.PdfOptions options)
        {
            var core = options?.Core;
            using var document = new PdfDocument();
            foreach (var image in Pages)
            {
                var bitmap = image.Bitmap;
                var size = options?.Size;
                double pageWidth = size is { Width: > 0, Height: > 0 } ? size.Value.Width : bitmap.Width;
                double pageHeight = size is { Width: > 0, Height: > 0 } ? size.Value.Height : bitmap.Height;
                var page = document.AddPage();
                page.Width = XUnit.FromPoint(pageWidth);
                page.Height = XUnit.FromPoint(pageHeight);
                var scale = Math.Min(1, Math.Min(pageWidth / bitmap.Width, pageHeight / bitmap.Height));
                double width = bitmap.Width * scale, height = bitmap.Height * scale;
                using var encoded = new MemoryStream(Encode(bitmap, core?.Jpeg == true ? core.Quality : null));
                using var picture = XImage.FromStream(encoded);
                using var gfx = XGraphics.FromPdfPage(page);
                gfx.DrawImage(picture, (pageWidth - width) / 2, (pageHeight - height) / 2, width, height);
            }
            StandIn.PlainPdf.Save(document, stream, core?.PdfA == true ? "A" : null);
        }

        /// <summary>The pixels flattened on white (a page has no transparency; PDF/A-1 allows none), as JPEG at the quality given, else PNG.</summary>
        private static byte[] Encode(SKBitmap bitmap, int? jpegQuality)
        {
            using var opaque = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Opaque));
            using (var canvas = new SKCanvas(opaque))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            using var data = jpegQuality != null
                ? opaque.Encode(SKEncodedImageFormat.Jpeg, Math.Clamp(jpegQuality.Value, 1, 100))
                : opaque.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }

        public virtual void Dispose()
        {
            Bitmap?.Dispose();
            Bitmap = null;
        }
    }

    /// <summary>A JPEG, PNG, GIF (its first frame), BMP or other image SkiaSharp decodes.</summary>
    internal sealed class RasterImage : Image
    {
    }
}

namespace Aspose.Imaging
{
    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }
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
    /// <summary>A TIFF: one frame per directory, each read as RGBA through LibTiff.</summary>
    public class TiffImage : Aspose.Imaging.Image
    {
        internal TiffImage(Stream data)
        {
            data.Position = 0;
            using var tiff = LibTiff.ClientOpen("in-memory", "r", data, new TiffStream())
                             ?? throw new InvalidDataException("The TIFF data cannot be read.");
            var frames = new List<TiffFrame>();
            do
            {
                var width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                var height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                var raster = new int[width * height];
                if (!tiff.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT))
                    throw new InvalidDataException($"TIFF directory {frames.Count} cannot be read.");
                // LibTiff gives each pixel as the bytes R, G, B, A.
                var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
                Marshal.Copy(raster, 0, bitmap.GetPixels(), raster.Length);
                frames.Add(new TiffFrame { Bitmap = bitmap });
            } while (tiff.ReadDirectory());
            Frames = frames.ToArray();
        }

        public TiffFrame[] Frames { get; }

        internal override SKBitmap Bitmap
        {
            get => Frames[0].Bitmap;
            set => Frames[0].Bitmap = value;
        }

        internal override IEnumerable<Image> Pages => Frames;

        public override void Dispose()
        {
            foreach (var frame in Frames)
                frame.Dispose();
        }
    }
}

namespace Aspose.Imaging.FileFormats.Tiff
{
    /// <summary>One page (directory) of a TIFF.</summary>
    public class TiffFrame : Aspose.Imaging.Image
    {
        internal TiffFrame() { }
    }
}

namespace Aspose.Imaging.FileFormats.Pdf
{
    public class PdfCoreOptions
    {
        public PdfCoreOptions() { }

        internal int Quality = 75;
        internal bool Jpeg;
        internal bool PdfA;

        public int JpegQuality { set => Quality = value; }
        public PdfImageCompressionOptions Compression { set => Jpeg = value == PdfImageCompressionOptions.Jpeg; }
        public Aspose.Imaging.PdfComplianceVersion PdfCompliance { set => PdfA = value == Aspose.Imaging.PdfComplianceVersion.PdfA1a; }
    }
}

namespace Aspose.Imaging.FileFormats.Pdf
{
    /// <summary>The document information of the PDF; the stand-in keeps what PDFsharp writes (no fields are set by the callers).</summary>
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

        internal Aspose.Imaging.SizeF? Size;
        internal Aspose.Imaging.FileFormats.Pdf.PdfCoreOptions Core;

        public Aspose.Imaging.SizeF PageSize { set => Size = value; }
        public Aspose.Imaging.FileFormats.Pdf.PdfCoreOptions PdfCoreOptions { set => Core = value; }
        public Aspose.Imaging.FileFormats.Pdf.PdfDocumentInfo PdfDocumentInfo { internal get; set; }
    }
}
