namespace Briraria.Platform.Converter.Helpers;

/// <summary>
/// Флаги процедуры сериализации XML данных
/// </summary>
[Flags]
public enum XmlSerializationFlags
{
    /// <summary>
    /// не задано
    /// </summary>
    None = 0x0,
    
    /// <summary>
    /// Устанавливать отступы
    /// </summary>
    Indent = 0x1,
    
    /// <summary>
    /// Удалить неподдерживаемые XML-ом символы
    /// </summary>
    RemoveUnsupportedChars = 0x2
}
