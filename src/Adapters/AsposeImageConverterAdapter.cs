/*
 * Implements IAsposeImageConverter by forwarding each call unchanged to the static
 * AsposeImageConverter.Convert overload that matches the input, either a file path or a stream.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Adapters;

public class AsposeImageConverterAdapter : IAsposeImageConverter
{
    /// <summary>
    /// Unlike the other adapters' path overloads, this one declares its output stream as
    /// non-nullable.
    /// </summary>
    public void ImageConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposeImageConverter.Convert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    public void ImageConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposeImageConverter.Convert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
