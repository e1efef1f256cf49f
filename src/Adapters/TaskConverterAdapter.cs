/*
 * Implements ITaskConverters by forwarding every call unchanged to the static Prepare2Docx,
 * Prepare2Pdf and TaskConverter entry points and returning their results. The overloads differ
 * only in how the task data arrives: as a TaskPassport object, as an XML stream, or as an XML file
 * path alongside an already loaded Aspose.Words Document. No state is kept between calls, so
 * running the DOCX step before the PDF step is left to the caller.
 */
using Aspose.Words;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Adapters;

/// <summary>
/// Конвертер задачи в pdf
/// </summary>
public class TaskConverterAdapter : ITaskConverters
{
    /// <summary>
    /// Шаг 1 - Объединение с паспортом и удаление макросов
    /// </summary>
    public Prepare2DocxResult DocxRun(Stream doc, TaskPassport passport, Stream output, Stream? cornerStamp = null)
    {
        // Same step as the overload below, with the task data given as a TaskPassport object
        // instead of a serialized XML stream.
        return Prepare2Docx.Run(doc, passport, output, cornerStamp);
    }

    public Prepare2DocxResult DocxRun(Stream doc, Stream xml, Stream output, Stream? cornerStamp = null)
    {
        return Prepare2Docx.Run(doc, xml, output, cornerStamp);
    }

    /// <summary>
    /// Шаг 2 - Обработка макросов и в pdf
    /// </summary>
    public Prepare2PdfResult PdfRun(Stream doc, Stream xml, Stream output, List<string> attachments, List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        // The attachments and clearMarks string lists pass through untouched; Prepare2Pdf.Run
        // decides how they are used.
        return Prepare2Pdf.Run(doc, xml, output, attachments, clearMarks, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    public Prepare2PdfResult PdfRun(Stream doc,
        TaskPassport passport,
        Stream output,
        List<string> attachments,
        List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        return Prepare2Pdf.Run(doc, passport, output, attachments, clearMarks, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    /// <summary>
    /// Takes a Document already loaded through Aspose.Words and reads the XML from a file path, so
    /// no document stream is parsed at this point.
    /// </summary>
    public Prepare2PdfResult PdfRun(Document document, string inputXmlPath, Stream output, List<string> attachments, List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        return Prepare2Pdf.Run(document, inputXmlPath, output, attachments, clearMarks, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    /// <summary>
    /// Here attachments arrive as streams, each paired with a bool, and this overload takes no
    /// clearMarks list.
    /// </summary>
    public Prepare2PdfResult PdfRun(Stream doc, TaskPassport passport, Stream output, Dictionary<Stream, bool> attachments, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        return Prepare2Pdf.Run(doc, passport, output, attachments, pdfFormat, pdfVersion, pdfExportOptimize);
    }

    /// <summary>
    /// Конвертировать Task в PDF
    /// </summary>
    public void TaskConvert(TaskContainer task, Stream output, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
    {
        // Converts the whole TaskContainer in one call and returns no intermediate Prepare2Docx or
        // Prepare2Pdf result.
        TaskConverter.Convert(task, output, pdfFormat, pdfVersion, pdfExportOptimize);
    }
}
