/*
 * Implements IAsposeWordConverter by forwarding each call unchanged to the static
 * AsposeWordConverter.Convert overload that matches the input, either a file path or a stream.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Adapters;

public class AsposeWordConverterAdapter : IAsposeWordConverter
{
    /// <summary>
    /// The output stream here is nullable, while the stream-input overload requires one.
    /// </summary>
    public void WordConvert(string input, Stream? outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        AsposeWordConverter.Convert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    public void WordConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        AsposeWordConverter.Convert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
