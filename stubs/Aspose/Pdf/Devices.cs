// Stand-in for the commercial Aspose.Pdf library: the devices. TiffDevice renders the pages with PDFtoImage (PDFium) and
// writes them as one multi-page TIFF with LibTiff.
using BitMiracle.LibTiff.Classic;
using SkiaSharp;

namespace Aspose.Pdf.Devices
{
    public abstract class DocumentDevice
    {
        public void Process(Aspose.Pdf.Document document, string outputFileName)
        {
            using var output = File.Create(outputFileName);
            Process(document, output);
        }

        public void Process(Aspose.Pdf.Document document, Stream outputStream) => Write(document, outputStream);

        internal abstract void Write(Aspose.Pdf.Document document, Stream output);
    }

    public class TiffDevice : DocumentDevice
    {
        /// <summary>
        /// Every page is rendered at this fixed resolution, because this stub has no constructor
        /// taking a Resolution or TiffSettings as Aspose.Pdf's TiffDevice does.
        /// </summary>
        private const int Dpi = 150;

        public TiffDevice() { }

        /// <summary>One TIFF page per PDF page: RGB, LZW-compressed, at 150 dpi.</summary>
        internal override void Write(Aspose.Pdf.Document document, Stream output)
        {
            var bytes = document.Saved();
            var count = document.Pages.Count;
            using var tiff = Tiff.ClientOpen("document.tiff", "w", output, new OpenStream());
            var number = 0;
#pragma warning disable CA1416 // PDFtoImage runs on Linux, Windows and macOS, where this stand-in runs
            foreach (var rendered in PDFtoImage.Conversion.ToImages(bytes, options: new PDFtoImage.RenderOptions(Dpi: Dpi, BackgroundColor: SKColors.White)))
            {
#pragma warning restore CA1416
                using var bitmap = rendered.ColorType == SKColorType.Rgba8888 ? rendered : rendered.Copy(SKColorType.Rgba8888);
                tiff.SetField(TiffTag.IMAGEWIDTH, bitmap.Width);
                tiff.SetField(TiffTag.IMAGELENGTH, bitmap.Height);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                tiff.SetField(TiffTag.ROWSPERSTRIP, 16);
                tiff.SetField(TiffTag.XRESOLUTION, (double)Dpi);
                tiff.SetField(TiffTag.YRESOLUTION, (double)Dpi);
                tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                tiff.SetField(TiffTag.PAGENUMBER, number, count);
                var pixels = bitmap.Bytes;
                var row = new byte[bitmap.Width * 3];
                for (var y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0, from = y * bitmap.RowBytes; x < row.Length; x += 3, from += 4)
                    {
                        row[x] = pixels[from];
                        row[x + 1] = pixels[from + 1];
                        row[x + 2] = pixels[from + 2];
                    }
                    tiff.WriteScanline(row, y);
                }
                tiff.WriteDirectory();
                if (!ReferenceEquals(bitmap, rendered))
                    rendered.Dispose();
                number++;
            }
        }

        /// <summary>Leaves the caller's stream open when the TIFF is closed.</summary>
        private sealed class OpenStream : TiffStream
        {
            public override void Close(object clientData) { }
        }
    }
}
