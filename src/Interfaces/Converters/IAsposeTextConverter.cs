using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Interfaces.Converters
{
    /// <summary>
    /// Базовый интерфейс для преобразовании из текстовых файлов.
    /// </summary>
    public interface IAsposeTextConverter
    {
        /// <summary>
        /// Конвертирует текстовый файл.
        /// </summary>
        /// <param name="input">Входной путь.</param>
        /// <param name="outputStream">Выходной поток.</param>
        /// <param name="pdfFormat">Формат PDF.</param>
        /// <param name="pdfVersion">Версия PDF.</param>
        /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
        void TextConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);

        /// <summary>
        /// Конвертирует текстовый файл.
        /// </summary>
        /// <param name="inputStream">Входной поток.</param>
        /// <param name="outputStream">Выходной поток.</param>
        /// <param name="pdfFormat">Формат PDF.</param>
        /// <param name="pdfVersion">Версия PDF.</param>
        /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
        void TextConvert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);
    }
}
