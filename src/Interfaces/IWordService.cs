using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Types;
using System;
using System.Runtime.CompilerServices;

namespace Briraria.Platform.Converter.Interfaces;

/// <summary>
/// Преобразования от документов word.
/// </summary>
public interface IWordService
{
    #region DOCX to ODF

    /// <summary>
    /// Преобразование Docx-файла в Odf-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="output">Выходной путь.</param>
    void DocxToOdf(string input, string output);

    /// <summary>
    /// Преобразует Docx-поток в Odf-поток.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <returns>Выходной поток.</returns>
    Stream DocxToOdf(Stream input);

    #endregion

    #region DOCX to PDF

    /// <summary>
    /// Преобразование Docx-файла в Pdf-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="output">Выходной путь.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    void DocxToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7);

    /// <summary>
    /// Преобразует Docx-поток в Pdf-поток.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <param name="pdfFormat">Формат PDF.</param>
    /// <param name="pdfVersion">Версия PDF.</param>
    /// <returns>Выходной поток.</returns>
    Stream DocxToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7);

    #endregion

    #region DOCX to RTF

    /// <summary>
    /// Преобразование Docx-файла в Rtf-файл.
    /// </summary>
    /// <param name="input">Входной путь.</param>
    /// <param name="output">Выходной путь.</param>
    void DocxToRtf(string input, string output);

    /// <summary>
    /// Преобразует Docx-поток в Rtf-поток.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <returns>Выходной поток.</returns>
    Stream DocxToRtf(Stream input);

    #endregion
}
