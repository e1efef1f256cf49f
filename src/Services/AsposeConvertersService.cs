/*
 * Exposes every Aspose converter interface through one object by forwarding each call, with
 * unchanged arguments, to an implementation injected for that interface. Spreadsheet, HTML, image,
 * presentation and Word conversions each go to their own converter. The DocxRun, PdfRun and
 * TaskConvert task operations all go to the single ITaskConverters instance. The class keeps no
 * state beyond the six references set in the constructor, so calls need no particular order.
 */
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Services;

/// <summary>
/// Implements both the aggregate interface and each specific one, so callers can depend on
/// whichever narrow interface they need and still be served by this facade.
/// </summary>
public sealed class AsposeConvertersService :
    IAsposeConvertersService,
    IAsposeExcelConverter,
    IAsposeHtmlConverter,
    IAsposeImageConverter,
    IAsposePowerPointConverter,
    IAsposeWordConverter,
    ITaskConverters {

    private readonly IAsposeExcelConverter _excel;
    private readonly IAsposeHtmlConverter _html;
    private readonly IAsposeImageConverter _image;
    private readonly IAsposePowerPointConverter _powerpoint;
    private readonly IAsposeWordConverter _word;
    private readonly ITaskConverters _task;

    /// <summary>
    /// The arguments are stored without null checks, so a missing implementation only shows up as a
    /// NullReferenceException when its first forwarded method runs.
    /// </summary>
    public AsposeConvertersService(IAsposeExcelConverter excel, IAsposeHtmlConverter html, IAsposeImageConverter image, IAsposePowerPointConverter powerpoint, IAsposeWordConverter word, ITaskConverters task) {
        _excel = excel;
        _html = html;
        _image = image;
        _powerpoint = powerpoint;
        _word = word;
        _task = task;
    }

    /// <summary>
    /// The string and Stream overloads share a method name, and the argument's static type picks
    /// which overload of _excel is called. pdfFormat, pdfVersion and pdfExportOptimize pass through
    /// untouched.
    /// </summary>
    public void ExcelConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _excel.ExcelConvert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    public void ExcelConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _excel.ExcelConvert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    /// <summary>
    /// HTML has only the string form here, unlike the other document kinds, which also accept a
    /// Stream.
    /// </summary>
    public void HtmlConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _html.HtmlConvert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    public void ImageConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _image.ImageConvert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    public void ImageConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _image.ImageConvert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    public void PowerPointConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _powerpoint.PowerPointConvert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    public void PowerPointConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _powerpoint.PowerPointConvert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    public void WordConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _word.WordConvert(input, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    public void WordConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _word.WordConvert(inputStream, outputStream, pdfFormat, pdfVersion, pdfExportOptimize);

    /// <summary>
    /// cornerStamp defaults to null, and that null is forwarded as is, so the task converter
    /// decides what a missing stamp means.
    /// </summary>
    public Prepare2DocxResult DocxRun(Stream doc, TaskPassport passport, Stream output, Stream? cornerStamp = null) =>
        _task.DocxRun(doc, passport, output, cornerStamp);

    /// <summary>
    /// This differs from the previous overload only in supplying the passport as a raw XML stream
    /// instead of a TaskPassport object.
    /// </summary>
    public Prepare2DocxResult DocxRun(Stream doc, Stream xml, Stream output, Stream? cornerStamp = null) =>
        _task.DocxRun(doc, xml, output, cornerStamp);

    /// <summary>
    /// The PdfRun overloads differ in how the source and passport arrive: a stream plus an XML
    /// stream, a stream plus a TaskPassport, or an already loaded Words document plus an XML path.
    /// </summary>
    public Prepare2PdfResult PdfRun(Stream doc, Stream xml, Stream output, List<string> attachments, List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _task.PdfRun(doc, xml, output, attachments, clearMarks, pdfFormat, pdfVersion, pdfExportOptimize);

    public Prepare2PdfResult PdfRun(Stream doc, TaskPassport passport, Stream output, List<string> attachments, List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _task.PdfRun(doc, passport, output, attachments, clearMarks, pdfFormat, pdfVersion, pdfExportOptimize);

    public Prepare2PdfResult PdfRun(Aspose.Words.Document document, string inputXmlPath, Stream output, List<string> attachments, List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _task.PdfRun(document, inputXmlPath, output, attachments, clearMarks, pdfFormat, pdfVersion, pdfExportOptimize);

    /// <summary>
    /// This variant takes attachments as a stream-to-flag map and has no separate clearMarks list.
    /// </summary>
    public Prepare2PdfResult PdfRun(Stream doc, TaskPassport passport, Stream output, Dictionary<Stream, bool> attachments, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _task.PdfRun(doc, passport, output, attachments, pdfFormat, pdfVersion, pdfExportOptimize);

    /// <summary>
    /// Runs a whole TaskContainer, writing the result into output with the given PDF settings.
    /// </summary>
    public void TaskConvert(TaskContainer task, Stream output, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize) =>
        _task.TaskConvert(task, output, pdfFormat, pdfVersion, pdfExportOptimize);
}
