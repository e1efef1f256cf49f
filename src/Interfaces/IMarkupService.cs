namespace Briraria.Platform.Converter.Interfaces;

/// <summary>
/// Преобразования из форматов разметки.
/// </summary>
public interface IMarkupService
{
    #region HTML to ODS

    /// <summary>
    /// Преобразование Html-файла в Ods-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="output">Выходной путь.</param>
    void HtmlToOds(string input, string output);

    /// <summary>
    /// Преобразование Html-потока в Ods-поток.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <returns>Выходной поток.</returns>
    Stream HtmlToOds(Stream input);

    #endregion

    #region HTML to XLSX

    /// <summary>
    /// Преобразование Html-файла в Xlsx-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="output">Выходной путь.</param>
    void HtmlToXlsx(string input, string output);

    /// <summary>
    /// Преобразование Html-потока в Xlsx-поток.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <returns>Выходной поток.</returns>
    Stream HtmlToXlsx(Stream input);

    #endregion

    #region HTML to PDF

    /// <summary>
    /// Преобразует Html-поток в Pdf-поток.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <returns>Выходной поток.</returns>
    Stream HtmlToPdf(Stream input);

    #endregion
}
