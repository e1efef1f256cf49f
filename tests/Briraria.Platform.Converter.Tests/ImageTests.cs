/*
 * Converts multi-frame and wide images to PDF with the SkiaSharp-based and Aspose-based converters
 * and checks page count, page size, image encoding and PDF/A metadata with PdfPig. The inputs are
 * made in code, a two-frame GIF assembled byte by byte and a two-directory TIFF written with
 * LibTiff, both in a temporary folder that Dispose deletes after each test.
 */
using BitMiracle.LibTiff.Classic;
using Briraria.Platform.Converter.Converters.FileToPdf;
using Microsoft.Extensions.Logging.Abstractions;
using SkiaSharp;
using UglyToad.PdfPig;
using PdfFormat = Briraria.Platform.Converter.Types.PdfFormat;
using PdfVersion = Briraria.Platform.Converter.Types.PdfVersion;

namespace Briraria.Platform.Converter.Tests;

public sealed class ImageTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ImageTests-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void SkiaSharpConverterGivesOneA4PagePerGifFrameAndTiffDirectoryInEveryForm()
    {
        var gif = Path.Combine(_dir, "two.gif");
        File.WriteAllBytes(gif, TwoFrameGif());
        var tif = Path.Combine(_dir, "two.tif");
        WriteTwoPageTiff(tif);

        // Each input goes through all three overloads, path to path, path to stream and stream to
        // stream, and every result must be two portrait A4 pages.
        foreach (var input in new[] { gif, tif })
        {
            var output = input + ".pdf";
            SkiaSharpImageConverter.Convert(NullLogger.Instance, input, output, false, PdfFormat.Default, PdfVersion.v_1_7, 0);
            AssertTwoA4Pages(File.ReadAllBytes(output));

            using (var fromPath = new MemoryStream())
            {
                SkiaSharpImageConverter.Convert(input, fromPath, PdfFormat.Default, PdfVersion.v_1_7, 0);
                AssertTwoA4Pages(fromPath.ToArray());
            }

            using var source = new MemoryStream(File.ReadAllBytes(input));
            using var fromStream = new MemoryStream();
            SkiaSharpImageConverter.Convert(source, fromStream, PdfFormat.Default, PdfVersion.v_1_7, 0);
            AssertTwoA4Pages(fromStream.ToArray());
        }
    }

    [Fact]
    public void AsposeConverterPutsAWidePngOnOneLandscapePageAndEachTiffFrameOnItsOwnPage()
    {
        var png = Path.Combine(_dir, "wide.png");
        using (var bitmap = new SKBitmap(1200, 400))
        {
            bitmap.Erase(SKColors.SteelBlue);
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(png, data.ToArray());
        }
        var output = Path.Combine(_dir, "wide.pdf");
        var before = GuidFolders();

        AsposeImageConverter.Convert(NullLogger.Instance, png, output, false, PdfFormat.PdfA, PdfVersion.v_1_7, 0);

        // Compares the GUID-named folders in the system temp folder before and after the
        // conversion: none of the new ones may be left existing and empty.
        Assert.DoesNotContain(GuidFolders().Except(before), d => Directory.Exists(d) && !Directory.EnumerateFileSystemEntries(d).Any());
        using var pdf = PdfDocument.Open(output);
        var page = Assert.Single(pdf.GetPages());
        // Landscape A4 is 842 points wide; the 1200 by 400 image keeps its 3:1 ratio, so the page
        // is 842/3, about 280.7 points high, which the int cast truncates to 280.
        Assert.Equal((842, 280), ((int)page.Width, (int)page.Height));
        var image = Assert.Single(page.GetImages());
        Assert.NotEqual(new byte[] { 0xFF, 0xD8 }, image.RawBytes.ToArray()[..2]); // not JPEG, as pdfExportOptimize 0 asks
        Assert.True(pdf.TryGetXmpMetadata(out var xmp));
        Assert.Contains("pdfaid", xmp.GetXDocument().ToString());

        // A failed conversion leaves no side file behind that would stop the next one.
        Assert.ThrowsAny<Exception>(() => AsposeImageConverter.Convert(NullLogger.Instance, png, output, false, PdfFormat.Default, PdfVersion.v_1_7, 0));
        // Differs from the refused call only in the flag, now true, and must go through.
        AsposeImageConverter.Convert(NullLogger.Instance, png, output, true, PdfFormat.Default, PdfVersion.v_1_7, 0);

        var tif = Path.Combine(_dir, "two.tif");
        WriteTwoPageTiff(tif);
        // Each 8 by 4 TIFF page is wider than high and must come out on its own landscape A4 page,
        // with 50 as the last argument.
        AsposeImageConverter.Convert(NullLogger.Instance, tif, tif + ".pdf", false, PdfFormat.PdfA, PdfVersion.v_1_7, 50);
        using var merged = PdfDocument.Open(tif + ".pdf");
        Assert.All(merged.GetPages(), p => Assert.Equal((842, 595), ((int)p.Width, (int)p.Height)));
        Assert.All(merged.GetPages(), p => Assert.Equal(new byte[] { 0xFF, 0xD8 }, p.GetImages().Single().RawBytes.ToArray()[..2])); // JPEG at quality 50
        Assert.Equal(2, merged.NumberOfPages);
        Assert.True(merged.TryGetXmpMetadata(out var mergedXmp));
        Assert.Contains("pdfaid", mergedXmp.GetXDocument().ToString());
    }

    private static string[] GuidFolders() =>
        Directory.GetDirectories(Path.GetTempPath()).Where(d => Guid.TryParse(Path.GetFileName(d), out _)).ToArray();

    private static void AssertTwoA4Pages(byte[] bytes)
    {
        using var pdf = PdfDocument.Open(bytes);
        Assert.Equal(2, pdf.NumberOfPages);
        // Sizes are rounded before comparing, since A4 in points is not a whole number.
        Assert.All(pdf.GetPages(), p => Assert.Equal((595, 842), ((int)Math.Round(p.Width), (int)Math.Round(p.Height))));
    }

    /// <summary>A GIF89a of two 2x2 frames (red, then blue), each pixel its own 3-bit LZW code between clear codes.</summary>
    private static byte[] TwoFrameGif()
    {
        var gif = new List<byte>("GIF89a"u8.ToArray()) { 2, 0, 2, 0, 0xF1, 0, 0, 255, 0, 0, 0, 0, 255, 0, 0, 0, 0, 0, 0 };
        foreach (var colour in new[] { 0, 1 })
        {
            gif.AddRange(new byte[] { 0x21, 0xF9, 4, 0, 10, 0, 0, 0, 0x2C, 0, 0, 0, 0, 2, 0, 2, 0, 0, 2 });
            var bits = 0L;
            // For these 3-bit codes, 4 is the clear code and 5 the end-of-information code, with
            // the colour index as the code of each pixel.
            var codes = new[] { 4, colour, colour, 4, colour, colour, 5 };
            for (var i = 0; i < codes.Length; i++)
                bits |= (long)codes[i] << (3 * i);
            gif.Add(3);
            // The 21 bits fit in three bytes; on a little-endian machine the first three bytes of
            // the array hold them, and they form one three-byte data sub-block, after which the 0
            // ends the frame's image data.
            gif.AddRange(BitConverter.GetBytes(bits)[..3]);
            gif.Add(0);
        }
        gif.Add(0x3B);
        return gif.ToArray();
    }

    private static void WriteTwoPageTiff(string path)
    {
        using var tiff = Tiff.Open(path, "w");
        for (var page = 0; page < 2; page++)
        {
            tiff.SetField(TiffTag.IMAGEWIDTH, 8);
            tiff.SetField(TiffTag.IMAGELENGTH, 4);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
            tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tiff.SetField(TiffTag.ROWSPERSTRIP, 4);
            // Each scanline is 8 pixels of 3 samples; page 0 is all zeros and page 1 all 120, so
            // the two pages differ.
            var row = Enumerable.Repeat((byte)(page * 120), 8 * 3).ToArray();
            for (var y = 0; y < 4; y++)
                tiff.WriteScanline(row, y);
            // Closes the current page so the next SetField calls start a second directory.
            tiff.WriteDirectory();
        }
    }
}
