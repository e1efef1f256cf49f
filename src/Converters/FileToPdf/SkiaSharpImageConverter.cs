/*
 * Renders raster images into PDF with SkiaSharp, one A4 page per codec frame or TIFF directory.
 * Each public Convert picks the TIFF path or the general codec path, by file extension or by the
 * stream's first bytes, and the matching CreateFrom* method draws every page onto an SKDocument
 * and then closes it. The path-to-path overload writes to a sibling .tmp file and moves it into
 * place at the end. The stream overloads build the PDF in a MemoryStream and copy it out only once
 * it is complete. Images that fit the page are centred at pixel size by GetRectangle, and larger
 * ones are stretched to the full page.
 */
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using PageSize = Aspose.Pdf.PageSize;

namespace Briraria.Platform.Converter.Converters.FileToPdf;

/// <summary>
/// Конвертер для картинок и GIF
/// </summary>
public class SkiaSharpImageConverter
{
    /// <summary>
    /// Converts the file at input into a PDF at output. An existing output file is deleted only
    /// when overwrite is true. Otherwise File.Move throws if output exists, and the catch block
    /// logs the error, deletes the .tmp file and rethrows, leaving the existing file untouched.
    /// </summary>
    public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        logger.LogDebug("SkiaSharpImageConverter. start convertation: {inputFile}", input);

        var outputTmp = output + ".tmp";

        try
        {
            // The prefix test matches both ".tif" and ".tiff" in any letter case, such as
            // "Scan.TIFF". Every other extension, including none, goes to the codec path.
            if (Path.GetExtension(input).StartsWith(".tif", StringComparison.OrdinalIgnoreCase))
            {
                CreateFromTiff(logger, input, outputTmp);
            }
            else
            {
                CreateFromImage(logger, input, outputTmp);
            }

            if (overwrite && File.Exists(output))
            {
                File.Delete(output);
            }

            // The PDF gets its final name only after it has been fully written and closed, so a
            // failed run never leaves a partial file at output.
            File.Move(outputTmp, output);

            logger.LogDebug("SkiaSharpImageConverter. end convertation: {inputFile} -> {outputFile} ", input, output);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Ошибка конвертации SkiaSharpImageConverter: {inputFile}", input);

            // File.Delete does nothing if the .tmp file was never created, so an early failure is
            // still reported by the rethrow below.
            File.Delete(outputTmp);

            throw;
        }
    } 

    /// <summary>
    /// Конвертировать из потока
    /// </summary>
    public static void Convert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        using var tmpStream = new MemoryStream();
        
        if (IsTiff(inputStream))
        {
            CreateFromTiff(inputStream, tmpStream);
        }
        else
        {
            CreateFromImage(inputStream, tmpStream);
         }

        // Rewinds the buffer after SKDocument has written to it, so CopyTo copies the whole PDF
        // from its first byte. outputStream receives data only after rendering succeeded, and it
        // is neither rewound nor closed here.
        tmpStream.Position = 0;
        tmpStream.CopyTo(outputStream);
    }

    /// <summary>
    /// Проверить является ли файл TIFF
    /// </summary>
    private static bool IsTiff(Stream stream)
    {
        // Reads four bytes and then seeks back, leaving the stream at position 0 whatever the
        // result. Bytes that a short read does not fill stay zero.
        var header = new byte[4];
        stream.Read(header, 0, 4);
        stream.Seek(0, SeekOrigin.Begin);

        // The two header forms for little- and big-endian byte order, as the variable names say. A
        // match with either one sends the stream down the TIFF path.
        var littleEndian = new byte[] {73, 73, 42, 0};
        var bigEndian = new byte[] {77, 77, 0, 42};

        return header.SequenceEqual(littleEndian) || header.SequenceEqual(bigEndian);
    }

    private static void CreateFromImage(Stream inputStream, Stream outputStream)
    {
        // The document writes into outputStream as each page ends. The Close call at the bottom
        // finishes it before the caller rewinds and copies the buffer.
        using var pdfDoc = SKDocument.CreatePdf(outputStream);
        inputStream.Seek(0, SeekOrigin.Begin);
        using var codec = SKCodec.Create(inputStream);
        if (codec != null && codec.FrameCount > 0)
        {
            for (int i = 0; i < codec.FrameCount; i++)
            {
                // Each frame gets a new bitmap at the codec's full size. SKCodecOptions(i) selects
                // frame i, which is decoded directly into that bitmap's pixel memory.
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height);
                using SKBitmap bitmap = new SKBitmap(info);  
                IntPtr bitmapPtr = bitmap.GetPixels(out _);
                var opts = new SKCodecOptions(i);                
                codec.GetPixels(info, bitmapPtr, opts); 
                
                var page = PageSize.A4;
                // Pages take the A4 size from Aspose.Pdf's PageSize, and images are placed at one
                // pixel per page unit.
                using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                    // An image that fits in both directions is centred at its own size. If either
                    // side exceeds the page, the image is stretched over the whole page without
                    // keeping its aspect ratio.
                    if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                    {
                        var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                        canvas.DrawBitmap(bitmap, rect, null);
                    }
                    else
                    {
                        var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                        canvas.DrawBitmap(bitmap, rectangle, null);  
                    }

                    // EndPage must run before the canvas is disposed and before the next
                    // BeginPage, so each frame becomes exactly one page.
                    pdfDoc.EndPage();

                }
            }
        }
        else
        {
            using SKBitmap bitmap = SKBitmap.Decode(codec);            
            
            var page = PageSize.A4;
            using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                {
                    var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                    canvas.DrawBitmap(bitmap, rect, null);
                }
                else
                {
                    var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                    canvas.DrawBitmap(bitmap, rectangle, null);  
                }

                pdfDoc.EndPage();                
            }
        }
        // Close finishes the document; without it the buffer would not hold a complete PDF when
        // the caller copies it.
        pdfDoc.Close(); 
    }

    private static void CreateFromTiff(Stream inputStream, Stream outputStream)
    {
        using var pdfDoc = SKDocument.CreatePdf(outputStream);
        inputStream.Seek(0, SeekOrigin.Begin);
        // LibTiff reads straight from inputStream through TiffStream; "in-memory" is only the name
        // handed to LibTiff.
        using var tif = Tiff.ClientOpen("in-memory", "r", inputStream, new TiffStream());
        // Each TIFF directory holds one image, and each is rendered as its own page in file order.
        int directoryCount = tif.NumberOfDirectories();  
        for (var i = 0; i < directoryCount; i++)  
        {  
            // The directory must be selected first, because GetField reads its tags from the
            // current directory.
            tif.SetDirectory((short)i);
            var width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();  
            var height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();  
  
            using SKBitmap bitmap = new SKBitmap();
            SKImageInfo info = new SKImageInfo(width, height); 
            // One int per pixel gives four bytes per pixel, matching info.RowBytes for a 32-bit
            // colour type, so Skia can use the array itself as the bitmap's pixel buffer.
            var raster = AllocateRaster(width, height);
            // Pinning stops the array from moving while Skia holds its address. The release
            // delegate frees the handle when the bitmap lets go of its pixels, so the pin lasts
            // exactly as long as the bitmap.
            var pinnedRaster = GCHandle.Alloc(raster, GCHandleType.Pinned);
            bitmap.InstallPixels(info, pinnedRaster.AddrOfPinnedObject(), info.RowBytes, null, (addr, ctx) => { pinnedRaster.Free(); }, null);  

            // Decodes the page to RGBA with row zero at the top, writing directly into the pinned
            // memory that the bitmap displays.
            tif.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT);
            // LibTiff's RGBA order puts red first. Where the platform colour type is BGRA, red and
            // blue are swapped in place, with raster.Length giving the pixel count.
            if (SKImageInfo.PlatformColorType == SKColorType.Bgra8888)
            {
                SKSwizzle.SwapRedBlue(pinnedRaster.AddrOfPinnedObject(), raster.Length);  
            }
            
            var page = PageSize.A4;
            using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                {
                    var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                    canvas.DrawBitmap(bitmap, rect, null);
                }
                else
                {
                    var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                    canvas.DrawBitmap(bitmap, rectangle, null);  
                }

                pdfDoc.EndPage();
            }
        }
        
        pdfDoc.Close(); 
    }

    /// <summary>
    /// Конвертировать из файла
    /// </summary>
    public static void Convert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        // Same shape as the stream overload, but the TIFF choice comes from the file extension, as
        // in the path-to-path overload, rather than from the content.
        using var tmpStream = new MemoryStream();
        
        if (Path.GetExtension(input).StartsWith(".tif", StringComparison.OrdinalIgnoreCase))
        {
            CreateFromTiff(input, tmpStream);
        }
        else
        {
            CreateFromImage(input, tmpStream);
        }

        tmpStream.Position = 0;
        tmpStream.CopyTo(outputStream);
    }

    private static void CreateFromImage(string input, MemoryStream outputStream)
    {
        using var pdfDoc = SKDocument.CreatePdf(outputStream);
        // With FileShare.None, opening fails with an IOException while another handle has the file
        // open, and other opens are refused while conversion runs.
        using var stream = new FileStream(input, FileMode.Open, FileAccess.Read, FileShare.None);
        using var managedStream = new SKManagedStream(stream);
        using var codec = SKCodec.Create(managedStream);
        if (codec != null && codec.FrameCount > 0)
        {
            for (int i = 0; i < codec.FrameCount; i++)
            {
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height);
                using SKBitmap bitmap = new SKBitmap(info);  
                IntPtr bitmapPtr = bitmap.GetPixels(out _);
                var opts = new SKCodecOptions(i);                
                codec.GetPixels(info, bitmapPtr, opts);

                var page = PageSize.A4;
                using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                    if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                    {
                        var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                        canvas.DrawBitmap(bitmap, rect, null);
                    }
                    else
                    {
                        var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                        canvas.DrawBitmap(bitmap, rectangle, null);  
                    }

                    pdfDoc.EndPage();
                }
            }
        }
        else
        {
            // The codec has already consumed the FileStream, so the stream is rewound before
            // SKBitmap.Decode reads the file again from the start.
            stream.Seek(0, SeekOrigin.Begin); 
            using SKBitmap bitmap = SKBitmap.Decode(stream);                 
            
            var page = PageSize.A4;
            using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                {
                    var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                    canvas.DrawBitmap(bitmap, rect, null);
                }
                else
                {
                    var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                    canvas.DrawBitmap(bitmap, rectangle, null);  
                }

                pdfDoc.EndPage();
            }
        }
        pdfDoc.Close(); 
    }

    private static void CreateFromTiff(string input, MemoryStream outputStream)
    {
        using var pdfDoc = SKDocument.CreatePdf(outputStream);
        using var stream = new FileStream(input, FileMode.Open, FileAccess.Read, FileShare.None);
        {
            stream.Seek(0, SeekOrigin.Begin);
            using var tif = Tiff.ClientOpen("in-memory", "r", stream, new TiffStream());
            int directoryCount = tif.NumberOfDirectories();  
            for (var i = 0; i < directoryCount; i++)  
            {  
                tif.SetDirectory((short)i);
                var width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();  
                var height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();  
  
                using SKBitmap bitmap = new SKBitmap();
                SKImageInfo info = new SKImageInfo(width, height); 
                var raster = AllocateRaster(width, height);
                var pinnedRaster = GCHandle.Alloc(raster, GCHandleType.Pinned);
                bitmap.InstallPixels(info, pinnedRaster.AddrOfPinnedObject(), info.RowBytes, null, (addr, ctx) => { pinnedRaster.Free(); }, null);  

                tif.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT);
                if (SKImageInfo.PlatformColorType == SKColorType.Bgra8888)
                {
                    SKSwizzle.SwapRedBlue(pinnedRaster.AddrOfPinnedObject(), raster.Length);  
                }
            
                var page = PageSize.A4;
                using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                    if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                    {
                        var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                        canvas.DrawBitmap(bitmap, rect);
                    }
                    else
                    {
                        var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                        canvas.DrawBitmap(bitmap, rectangle);  
                    }

                    pdfDoc.EndPage();
                }
            }
        }
        pdfDoc.Close(); 
        
    }

    /// <summary>
    /// Variant of the codec path used by the path-to-path Convert. SKDocument.CreatePdf(outputTmp)
    /// writes straight to the .tmp file rather than to memory. The debug messages call the two
    /// branches GIF and other image, but the branch is chosen only by the codec check.
    /// </summary>
    private static void CreateFromImage(ILogger logger, string input, string outputTmp)
    {
        logger.LogDebug("SkiaSharpImageConverter. CreateFromImage: {inputFile}", input);
        
        using var pdfDoc = SKDocument.CreatePdf(outputTmp);
        
        using var stream = new FileStream(input, FileMode.Open, FileAccess.Read, FileShare.None);
        using var managedStream = new SKManagedStream(stream);
        using var codec = SKCodec.Create(managedStream);
        if (codec != null && codec.FrameCount > 0)
        {
            logger.LogDebug("SkiaSharpImageConverter. CreateFromImage GIF: {inputFile}", input);
            
            for (int i = 0; i < codec.FrameCount; i++)
            {
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height);
                using SKBitmap bitmap = new SKBitmap(info);  
                IntPtr bitmapPtr = bitmap.GetPixels(out _);
                var opts = new SKCodecOptions(i);                
                codec.GetPixels(info, bitmapPtr, opts);

                var page = PageSize.A4;
                using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                    if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                    {
                        var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                        canvas.DrawBitmap(bitmap, rect, null);
                    }
                    else
                    {
                        var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                        canvas.DrawBitmap(bitmap, rectangle, null);  
                    }

                    pdfDoc.EndPage();
                }
            }
        }
        else
        {
            logger.LogDebug("SkiaSharpImageConverter. CreateFromImage other image: {inputFile}", input);
            
            stream.Seek(0, SeekOrigin.Begin); 
            using SKBitmap bitmap = SKBitmap.Decode(stream);                 
            
            var page = PageSize.A4;
            using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                {
                    var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                    canvas.DrawBitmap(bitmap, rect, null);
                }
                else
                {
                    var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                    canvas.DrawBitmap(bitmap, rectangle, null);  
                }

                pdfDoc.EndPage();
            }
        }
        pdfDoc.Close(); 
        
    }

    /// <summary>
    /// Variant of the TIFF path used by the path-to-path Convert, writing to the .tmp file. Each
    /// directory is pinned, read, swizzled and drawn as in the stream version.
    /// </summary>
    private static void CreateFromTiff(ILogger logger, string input, string outputTmp)
    {
        logger.LogDebug("SkiaSharpImageConverter. CreateFromTiff: {inputFile}", input);
        
        using var pdfDoc = SKDocument.CreatePdf(outputTmp);
        
        using var stream = new FileStream(input, FileMode.Open, FileAccess.Read, FileShare.None);
        {
            stream.Seek(0, SeekOrigin.Begin);
            using var tif = Tiff.ClientOpen("in-memory", "r", stream, new TiffStream());
            int directoryCount = tif.NumberOfDirectories();  
            for (var i = 0; i < directoryCount; i++)  
            {  
                tif.SetDirectory((short)i);
                var width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();  
                var height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();  
  
                using SKBitmap bitmap = new SKBitmap();
                SKImageInfo info = new SKImageInfo(width, height); 
                var raster = AllocateRaster(width, height);
                var pinnedRaster = GCHandle.Alloc(raster, GCHandleType.Pinned);
                bitmap.InstallPixels(info, pinnedRaster.AddrOfPinnedObject(), info.RowBytes, null, (addr, ctx) => { pinnedRaster.Free(); }, null);  

                tif.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT);
                if (SKImageInfo.PlatformColorType == SKColorType.Bgra8888)
                {
                    SKSwizzle.SwapRedBlue(pinnedRaster.AddrOfPinnedObject(), raster.Length);  
                }
            
                var page = PageSize.A4;
                using (var canvas = pdfDoc.BeginPage(page.Width, page.Height)) {
                    if (bitmap.Info.Size.Width <= page.Width && bitmap.Info.Size.Height <= page.Height)
                    {
                        var rect = GetRectangle(page.Width, page.Height, bitmap.Info.Size.Width, bitmap.Info.Size.Height);
                        canvas.DrawBitmap(bitmap, rect);
                    }
                    else
                    {
                        var rectangle = new SKRect(0, 0, page.Width, page.Height);  
                        canvas.DrawBitmap(bitmap, rectangle);  
                    }

                    pdfDoc.EndPage();
                }
            }
        }
        pdfDoc.Close(); 
    }

    /// <summary>
    /// Выделить буфер под RGBA-растр страницы TIFF
    /// </summary>
    private static int[] AllocateRaster(int width, int height)
    {
        // Rejects negative sizes. A width above int.MaxValue / 4 would overflow a row length of
        // four bytes per pixel, and the product is taken as long so it cannot wrap before the
        // comparison. For 30000x30000 the product is 900,000,000, which passes; 50000x50000 gives
        // 2,500,000,000, which throws.
        if (width < 0 || height < 0 || width > int.MaxValue / 4 || (long)width * height > Array.MaxLength)
        {
            throw new InvalidDataException($"Недопустимый размер изображения TIFF: {width}x{height}");
        }

        // This int multiplication cannot overflow, because the check above keeps the product
        // within Array.MaxLength, which is below int.MaxValue. A zero width or height yields an
        // empty array.
        return new int[width * height];
    }

    /// <summary>
    /// Centres an image on a page by splitting the leftover space equally on each side. For a
    /// 600x800 page and a 200x100 image the margins are 400 and 700, giving the rectangle from
    /// 200,350 to 400,450. Callers use it only when the image fits, so the margins are not negative
    /// there.
    /// </summary>
    internal static SKRect GetRectangle(float pageWidth, float pageHeight, float imageWidth, float imageHeight)
    {
        float leftMargin = pageWidth - imageWidth;
        float topMargin = pageHeight - imageHeight;
        return new SKRect(leftMargin/2, topMargin/2, (leftMargin/2) + imageWidth, (topMargin/2) + imageHeight);
    } 
}
