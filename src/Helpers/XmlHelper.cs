using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Briraria.Platform.Converter.Helpers;

/// <summary>
/// Хелпер для сериализации/десериализации XML данных
/// </summary>
public static class XmlHelper
{
    /// <summary>
    /// Регулярное выражение для данных с недопустимыми шаблонами
    /// </summary>
    // A character XML does not allow, or one half of a surrogate pair standing alone (a whole
    // pair is one valid character).
    private const string Pattern = @"[^\u0009\u000A\u000D\u0020-\uD7FF\uD800-\uDFFF\uE000-\uFFFD]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";

    /// <summary>
    /// Serializers built with attribute overrides, one per type and overrides object: each one
    /// generates an assembly that is never unloaded, so it is built once and reused.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type, XmlAttributeOverrides), XmlSerializer> Serializers = new();

    /// <summary>
    /// Сериализация данных в XML-файл
    /// </summary>
    /// <param name="obj">Данные</param>
    /// <param name="serializationFlags">Флаги сериализации</param>
    /// <param name="xmlAttributeOverrides">Атрибуты сериализации</param>
    public static void SerializeToXmlFile<T>(XmlSerializationFlags serializationFlags, XmlAttributeOverrides? xmlAttributeOverrides, string xmlString, T obj)
    {
        // The path must be non-blank, because the file is recreated at this location.
        if (string.IsNullOrWhiteSpace(xmlString))
        {
            throw new ArgumentException($"{nameof(xmlString)} не должен быть пустым");
        }

        // An existing file is deleted before writing, so the new XML replaces it entirely.
        if (File.Exists(xmlString))
        {
            File.Delete(xmlString);
        }

        var xmlSettings = new XmlWriterSettings
        {
            Indent = serializationFlags.HasFlag(XmlSerializationFlags.Indent)
        };

        using var writer = XmlWriter.Create(xmlString, xmlSettings);

        if (xmlAttributeOverrides != null)
        {
            GetSerializer(typeof(T), xmlAttributeOverrides).Serialize(writer, obj);
        }
        else
        {
            new XmlSerializer(typeof(T)).Serialize(writer, obj);
        }
    }

    /// <summary>
    /// Сериализация данных в Stream
    /// </summary>
    /// <param name="stream">Целевой поток</param>
    /// <param name="obj">Данные</param>
    /// <param name="serializationFlags">Флаги сериализации</param>
    /// <param name="xmlAttributeOverrides">Атрибуты сериализации</param>
    public static void SerializeToStream<T>(XmlSerializationFlags serializationFlags, XmlAttributeOverrides? xmlAttributeOverrides, Stream stream, T obj)
    {
        var xmlSettings = new XmlWriterSettings
        {
            Indent = serializationFlags.HasFlag(XmlSerializationFlags.Indent)
        };

        // Disposing the writer flushes it. The stream is written from its current position.
        using var writer = XmlWriter.Create(stream, xmlSettings);
        
        if (xmlAttributeOverrides != null)
        {
            GetSerializer(typeof(T), xmlAttributeOverrides).Serialize(writer, obj);
        }
        else
        {
            new XmlSerializer(typeof(T)).Serialize(writer, obj);
        }
    }

    /// <summary>
    /// Преобразовать данные в XML строку
    /// </summary>
    /// <param name="obj">Данные</param>
    /// <param name="serializationFlags">Флаги сериализации</param>
    /// <param name="xmlAttributeOverrides">Атрибуты сериализации</param>
    /// <returns>XML строка</returns>
    public static string SerializeToXmlString<T>(XmlSerializationFlags serializationFlags, XmlAttributeOverrides? xmlAttributeOverrides, T obj)
    {
        // Without overrides, the plain serializer constructor is used.
        if (xmlAttributeOverrides != null)
        {
            return ConvertToXml(serializationFlags, typeof(T), obj, xmlAttributeOverrides);
        }

        return ConvertToXml(serializationFlags, typeof(T), obj);
    }

    /// <summary>
    /// Конвертация данных в XML строку
    /// </summary>
    /// <param name="type">Тип</param>
    /// <param name="obj">Данные</param>
    /// <param name="xmlAttributeOverrides">Атрибуты сериализации</param>
    /// <returns>XML строка</returns>
    private static string ConvertToXml(XmlSerializationFlags options, Type type, object obj, XmlAttributeOverrides xmlAttributeOverrides)
    {
        // Only the RemoveUnsupportedChars flag affects the result. Indent is not applied to string
        // output.
        using var writer = new StringWriter();

        GetSerializer(type, xmlAttributeOverrides).Serialize(writer, obj);

        return FormatData(options, writer.ToString());
    }

    /// <summary>
    /// Конвертация данных в XML строку
    /// </summary>
    /// <param name="options">Параметры сериализации</param>
    /// <param name="type">Тип</param>
    /// <param name="obj">Данные</param>
    /// <returns>XML строка</returns>
    private static string ConvertToXml(XmlSerializationFlags options, Type type, object obj)
    {
        using var writer = new StringWriter();

        new XmlSerializer(type).Serialize(writer, obj);

        return FormatData(options, writer.ToString());
    }

    private static XmlSerializer GetSerializer(Type type, XmlAttributeOverrides xmlAttributeOverrides) =>
        Serializers.GetOrAdd((type, xmlAttributeOverrides), key => new XmlSerializer(key.Item1, key.Item2));

    /// <summary>
    /// Преобразование строки с учетом опций
    /// </summary>
    /// <param name="options">Флаги преобразования строки</param>
    /// <param name="str">Строка</param>
    /// <returns>Строка с примененными преобразованиями</returns>
    private static string FormatData(XmlSerializationFlags options, string str)
    {
        if (options.HasFlag(XmlSerializationFlags.RemoveUnsupportedChars))
        {
            // Each match is one disallowed character, and Replace removes every occurrence of it.
            // Repeated characters are therefore removed on the first match, and later matches find
            // nothing left to replace.
            foreach (Match match in Regex.Matches(str, Pattern))
            {
                foreach (var value in match.Groups.Values)
                {
                    str = str.Replace(value.Value, string.Empty);
                }
            }
        }

        return str;
    }
}
