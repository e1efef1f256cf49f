using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Interfaces.Converters;

/// <summary>
/// Базовый интерфейс для преобразования из документов word.
/// </summary>
public interface IAsposeWordConverter
{
    /// <summary>
    /// Конвертирует Word-поток.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="outputStream">Выходной поток.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    void WordConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);

    /// <summary>
    /// Конвертирует Word-поток.
    /// </summary>
    /// <param name="inputStream">Входной поток.</param>
    /// <param name="outputStream">Выходной поток.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    void WordConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);
}
