/*
 * Combines the spreadsheet, image, markup, PDF and Word conversion services behind one class,
 * forwarding each call to the matching injected service. File-path methods write to an output path
 * and return nothing. Stream methods return the stream produced by the inner service. No state is
 * shared between calls.
 */
using Briraria.Platform.Converter.Interfaces;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Services;

/// <summary>
/// Also implements each narrow service interface, so code asking for just one of them can receive
/// this facade.
/// </summary>
public class ConverterService : IConverterService, IExcelService, IImageService, IMarkupService, IPdfService, IWordService {

    private readonly IExcelService _excel;
    private readonly IImageService _image;
    private readonly IMarkupService _markup;
    private readonly IPdfService _pdf;
    private readonly IWordService _word;

    /// <summary>
    /// Each service is stored as given, with no null checks.
    /// </summary>
    public ConverterService(IExcelService excel, IImageService image, IMarkupService markup, IPdfService pdf, IWordService word) {
        _excel = excel;
        _image = image;
        _markup = markup;
        _pdf = pdf;
        _word = word;
    }

    public void DocxToOdf(string input, string output) =>
        _word.DocxToOdf(input, output);

    /// <summary>
    /// This method passes its own pdfFormat and pdfVersion explicitly, so when a caller omits them,
    /// these defaults (Default and v_1_7) apply and the inner service's defaults are never used.
    /// </summary>
    public void DocxToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) =>
        _word.DocxToPdf(input, output, pdfFormat, pdfVersion);

    public void DocxToRtf(string input, string output) =>
        _word.DocxToRtf(input, output);

    /// <summary>
    /// HTML is accepted as a string here. Whether it is markup or a path is decided by the markup
    /// service.
    /// </summary>
    public void HtmlToOds(string html, string output) =>
        _markup.HtmlToOds(html, output);

    public void HtmlToXlsx(string html, string output) =>
        _markup.HtmlToXlsx(html, output);

    public void JpgToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) =>
        _image.JpgToPdf(input, output, pdfFormat, pdfVersion);

    public void PngToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) =>
        _image.PngToPdf(input, output, pdfFormat, pdfVersion);

    public void PdfToTiff(string input, string output) =>
        _pdf.PdfToTiff(input, output);

    public void XlsToXlsx(string input, string output) =>
        _excel.XlsToXlsx(input, output);

    /// <summary>
    /// The returned stream comes straight from the inner service. Its position and disposal are as
    /// that service leaves them.
    /// </summary>
    public Stream HtmlToOds(Stream input) =>
        _markup.HtmlToOds(input);

    public Stream HtmlToXlsx(Stream input) =>
        _markup.HtmlToXlsx(input);

    public Stream XlsToXlsx(Stream input) =>
        _excel.XlsToXlsx(input);

    public Stream PdfToTiff(Stream input) =>
        _pdf.PdfToTiff(input);

    public Stream JpgToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) =>
        _image.JpgToPdf(input, pdfFormat, pdfVersion);

    public Stream PngToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) =>
        _image.PngToPdf(input, pdfFormat, pdfVersion);

    public Stream DocxToOdf(Stream input) =>
        _word.DocxToOdf(input);

    public Stream DocxToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) =>
        _word.DocxToPdf(input, pdfFormat, pdfVersion);

    public Stream DocxToRtf(Stream input) =>
        _word.DocxToRtf(input);

    /// <summary>
    /// HtmlToPdf exists only in stream form and takes no PDF format or version.
    /// </summary>
    public Stream HtmlToPdf(Stream input) =>
        _markup.HtmlToPdf(input);
}
