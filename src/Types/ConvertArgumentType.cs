namespace Briraria.Platform.Converter.Types;

/// <summary>
/// Параметры argument.
/// </summary>
public enum ConvertArgumentType
{
    /// <summary>
    /// Входной каталог.
    /// </summary>
    Input = 0,

    /// <summary>
    /// Выходной каталог.
    /// </summary>
    Output = 1,

    /// <summary>
    /// Каталог прикреплений.
    /// </summary>
    Attach = 2
}
