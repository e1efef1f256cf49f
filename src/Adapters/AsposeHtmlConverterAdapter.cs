/*
 * Implements IAsposeHtmlConverter with one path-based method that forwards all arguments unchanged
 * to the static AsposeHtmlConverter.Convert. There is no stream-input overload.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Adapters;

public class AsposeHtmlConverterAdapter : IAsposeHtmlConverter
{
    public void HtmlConvert(string input, Stream? outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion,
        int pdfExportOptimize)
    {
        AsposeHtmlConverter.Convert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
