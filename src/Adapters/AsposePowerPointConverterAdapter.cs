/*
 * Implements IAsposePowerPointConverter by forwarding each call unchanged to the static
 * AsposePowerPointConverter.Convert overload that matches the input, either a file path or a
 * stream.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Adapters;

public class AsposePowerPointConverterAdapter : IAsposePowerPointConverter
{
    /// <summary>
    /// The path overload takes a nullable output stream, while the stream overload below requires
    /// one.
    /// </summary>
    public void PowerPointConvert(string input, Stream? outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposePowerPointConverter.Convert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    public void PowerPointConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposePowerPointConverter.Convert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
