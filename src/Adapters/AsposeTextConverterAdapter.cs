/*
 * Implements IAsposeTextConverter by forwarding each call unchanged to the static
 * AsposeTextConverter.Convert overload that matches the input, either a file path or a stream.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Adapters;

public class AsposeTextConverterAdapter : IAsposeTextConverter
{
    /// <summary>
    /// The output stream here is nullable, while the stream-input overload requires one.
    /// </summary>
    public void TextConvert(string input, Stream? outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        AsposeTextConverter.Convert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    public void TextConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        AsposeTextConverter.Convert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
