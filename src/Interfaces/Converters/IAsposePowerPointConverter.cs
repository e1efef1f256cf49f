using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Interfaces.Converters;

/// <summary>
/// Базовый интерфейс для преобразования из презентаций.
/// </summary>
public interface IAsposePowerPointConverter
{
    /// <summary>
    /// Конвертирует PowerPoint-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="outputStream">Выходной поток.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    void PowerPointConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);

    /// <summary>
    /// Конвертирует PowerPoint-поток.
    /// </summary>
    /// <param name="inputStream">Входной поток.</param>
    /// <param name="outputStream">Выходной поток.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
    void PowerPointConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);
}
