using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Interfaces;

/// <summary>
/// Преобразования от изображений.
/// </summary>
public interface IImageService
{
    #region JPG to PDF

    /// <summary>
    /// Преобразование JPG-файла в PDF-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="output">Выходной путь.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    void JpgToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7);

    /// <summary>
    /// Преобразование JPG-потока в PDF-поток.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <returns>Выходной поток.</returns>
    Stream JpgToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7);

    #endregion

    #region Png to PDF

    /// <summary>
    /// Преобразование PNG-файла в PDF-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="output">Выходной путь.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    void PngToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7);

    /// <summary>
    /// Преобразование PNG-потока в PDF-поток.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <returns>Выходной поток.</returns>
    Stream PngToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7);

    #endregion
}
