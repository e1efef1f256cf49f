/*
 * Implements IAsposeExcelConverter by forwarding each call unchanged to the static
 * AsposeExcelConverter.Convert overload that matches the input, either a file path or a stream.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Adapters;

public class AsposeExcelConverterAdapter : IAsposeExcelConverter
{
    /// <summary>
    /// The path overload takes a nullable output stream, unlike the stream overload, and passes it
    /// on to Convert as given.
    /// </summary>
    public void ExcelConvert(string input, Stream? outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposeExcelConverter.Convert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    public void ExcelConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposeExcelConverter.Convert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
