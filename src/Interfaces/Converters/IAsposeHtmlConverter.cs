using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Interfaces.Converters
{
    /// <summary>
    /// Converts HTML to the chosen PDF format and version. Unlike the other converter interfaces,
    /// it takes input only as a file path, with no stream overload.
    /// </summary>
    public interface IAsposeHtmlConverter
    {
        /// <summary>
        /// Конвертирует Html-поток.
        /// </summary>
        /// <param name="input">Входной путь.</param>
        /// <param name="outputStream">Выходной поток.</param>
        /// <param name="pdfFormat">Формат PDF.</param>
        /// <param name="pdfVersion">Версия PDF.</param>
        /// <param name="pdfExportOptimize">Режим оптимизации (уровень сжатия).</param>
        void HtmlConvert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize);
    }
}
