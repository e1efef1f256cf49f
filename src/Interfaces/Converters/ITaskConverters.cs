using Aspose.Words;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Interfaces.Converters;

/// <summary>
/// Преобразование xps в pdf.
/// </summary>
public interface ITaskConverters
{
    /// <summary>
    /// Преобразование Word-файла и xps в Pdf-файл.
    /// </summary>
    /// <param name="task">Входной объект.</param>
    /// <param name="output">Выходной поток.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    void TaskConvert(TaskContainer task, Stream output, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);

    /// <summary>
    /// Запуск этапа преобразования xps в docx.
    /// </summary>
    /// <param name="doc">Входной поток.</param>
    /// <param name="passport">Входной паспорт.</param>
    /// <param name="output">Выходной поток.</param>
    /// <param name="cornerStamp">Поток с изображением штампа или цвета.</param>
    /// <returns>Результат операции.</returns>
    Prepare2DocxResult DocxRun(Stream doc, TaskPassport passport, Stream output, Stream cornerStamp = null);

    /// <summary>
    /// Запуск этапа преобразования xps в docx.
    /// </summary>
    /// <param name="doc">Входной поток.</param>
    /// <param name="xml">Входной xml.</param>
    /// <param name="output">Выходной поток.</param>
    /// <param name="cornerStamp">Поток с изображением штампа или цвета.</param>
    /// <returns>Результат операции.</returns>
    Prepare2DocxResult DocxRun(Stream doc, Stream xml, Stream output, Stream cornerStamp = null);

    /// <summary>
    /// Запуск этапа преобразования docx в pdf.
    /// </summary>
    /// <param name="doc">Входной поток.</param>
    /// <param name="xml">Входной xml.</param>
    /// <param name="output">Выходной поток.</param>
    /// <param name="attachments">Список путей прикреплений.</param>
    /// <param name="clearMarks">Список меток для удаления из документа.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    /// <returns>Результат операции.</returns>
    Prepare2PdfResult PdfRun(Stream doc, Stream xml, Stream output, List<string> attachments, List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);

    /// <summary>
    /// Запуск этапа преобразования docx в pdf.
    /// </summary>
    /// <param name="doc">Входной поток.</param>
    /// <param name="passport">Паспорт</param>
    /// <param name="output">Выходной поток.</param>
    /// <param name="attachments">Список путей прикреплений.</param>
    /// <param name="clearMarks">Список меток для удаления из документа.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    /// <returns>Результат операции.</returns>
    Prepare2PdfResult PdfRun(Stream doc, TaskPassport passport, Stream output, List<string> attachments, List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);

    /// <summary>
    /// Запуск этапа преобразования docx в pdf.
    /// </summary>
    /// <param name="document">Входной документ.</param>
    /// <param name="inputXmlPath">Пусть к входной метаинформации.</param>
    /// <param name="output">Выходной поток.</param>
    /// <param name="attachments">Список путей прикреплений.</param>
    /// <param name="clearMarks">Список меток для удаления из документа.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    /// <returns>Результат операции.</returns>
    Prepare2PdfResult PdfRun(Document document, string inputXmlPath, Stream output, List<string> attachments, List<string> clearMarks, PdfFormat pdfFormat, PdfVersion pdfVersion,  int pdfExportOptimize);

    /// <summary>
    /// Запуск этапа преобразования docx в pdf.
    /// </summary>
    /// <param name="doc">Входной поток.</param>
    /// <param name="passport">Входной паспорт.</param>
    /// <param name="output">Выходной поток.</param>
    /// <param name="attachments">Схема:
    /// Key - поток прикрепления;
    /// Value - Будет ли добавлено прикрепление в excel. true - да, false - нет(обычное вложение).
    /// </param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    /// <returns>Результат операции.</returns>
    Prepare2PdfResult PdfRun(Stream doc, TaskPassport passport, Stream output, Dictionary<Stream, bool> attachments, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);
}
