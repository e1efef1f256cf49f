namespace Briraria.Platform.Converter.Interfaces;

/// <summary>
/// Преобразования от PDF документов.
/// </summary>
public interface IPdfService
{
    #region PDF to TIFF

    /// <summary>
    /// Преобразование pdf-файла в tiff-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="output">Выходной путь.</param>
    void PdfToTiff(string input, string output);

    /// <summary>
    /// Преобразование pdf-потока в tiff-файл.
    /// </summary>
    /// <param name="input">Входной ток.</param>
    /// <returns>Выходной поток.</returns>
    Stream PdfToTiff(Stream input);

    #endregion
}
