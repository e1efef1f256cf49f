namespace Briraria.Platform.Converter.Types;

/// <summary>
/// Перечисление возможных форматов PDF.
/// </summary>
public enum PdfFormat
{
    /// <summary>
    /// PDF - Portable Document Format (PDF).
    /// </summary>
    Default,

    /// <summary>
    /// PDF/A - стандарт для длительного сохранения документов.
    /// </summary>
    PdfA
}
