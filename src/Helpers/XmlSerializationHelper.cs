using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Briraria.Platform.Converter.Helpers;

/// <summary>
///     Вспомогательный класс для XML десериализации
/// </summary>
public static class XmlSerializationHelper
{
    private static readonly Dictionary<Type, XmlSerializer> _serializerCache;

    static XmlSerializationHelper()
    {
        _serializerCache = new Dictionary<Type, XmlSerializer>();
    }

    /// <summary>
    /// The lock covers the whole type and serializes the use of the cache Dictionary, which is not
    /// thread-safe.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private static XmlSerializer GetSerializer(Type t)
    {
        // Поскольку при вызове конструктора сериализатора генерируется сборка, нам не всё равно сколько раз вызывать этот конструктор, поэтому храним ранее созданные сериализаторы в кэше.
        XmlSerializer serializer;
        if (!_serializerCache.TryGetValue(t, out serializer))
        {
            // Only serializers built with the plain Type constructor are cached here.
            serializer = new XmlSerializer(t);
            _serializerCache.Add(t, serializer);
        }

        return serializer;
    }

    /// <summary>
    ///     Сериализатор класса в строку XML
    /// </summary>
    public static string SerializeToXml(object o, XmlSerializerNamespaces xsn, Encoding encoding,
        XmlSerializationFlags parms = XmlSerializationFlags.None)
    {
        // The bytes are decoded by StreamReader, which detects a BOM and otherwise uses the
        // encoding they were written in (UTF-8 when none is given).
        using (var memoryStream = new MemoryStream())
        {
            SerializeToStream(o, memoryStream, xsn, encoding, parms);
            memoryStream.Seek(0, SeekOrigin.Begin);
            using (var reader = new StreamReader(memoryStream, encoding ?? Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    ///     Сериализатор класса в строку XML
    /// </summary>
    public static string SerializeToXml(object o, XmlSerializerNamespaces xsn)
    {
        // A null encoding becomes UTF-8 in SerializeToStream.
        return SerializeToXml(o, xsn, null);
    }

    /// <summary>
    ///     Сериализатор класса в строку XML
    /// </summary>
    public static string SerializeToXml(object o, Encoding encoding)
    {
        return SerializeToXml(o, null, encoding);
    }

    /// <summary>
    ///     Сериализатор класса в строку XML
    /// </summary>
    public static string SerializeToXml(object o)
    {
        return SerializeToXml(o, null, null);
    }

    /// <summary>
    ///     Десериализатор XML из XmlReader в объект
    /// </summary>
    public static T Deserialize<T>(XmlReader reader)
    {
        var serializer = GetSerializer(typeof(T));
        return (T)serializer.Deserialize(reader);
    }

    /// <summary>
    ///     Десериализатор XML из строки в объект
    /// </summary>
    public static T DeserializeFromXml<T>(string xml)
    {
        // The resolver is null so that external entities and DTD references are not fetched, and
        // normalization is off so that line endings and attribute whitespace pass through
        // unchanged.
        return Deserialize<T>(new XmlTextReader(new StringReader(xml)) {Normalization = false, XmlResolver = null});
    }

    /// <summary>
    ///     Десериализатор XML из потока в объект
    /// </summary>
    public static T DeserializeFromStream<T>(Stream stream)
    {
        // The stream is closed when the reader is disposed.
        using (var xsr = new XmlTextReader(stream) {Normalization = false, XmlResolver = null})
        {
            var o = Deserialize<T>(xsr);
            xsr.Close();
            return o;
        }
    }

    /// <summary>
    ///     Сериализатор класса в поток
    /// </summary>
    public static void SerializeToStream(object o, Stream stream, XmlSerializerNamespaces xsn, Encoding encoding,
        XmlSerializer serializer,
        bool indent = false)
    {
        // The stream is not closed by this method itself, but closing the XmlWriter with default
        // settings may close it.
        var settings = new XmlWriterSettings()
        {
            Encoding = encoding == null ? new UTF8Encoding() : encoding,
            Indent = indent
        };
        using (var xmlWriter = XmlWriter.Create(stream, settings))
        {
            if (xsn == null)
                serializer.Serialize(xmlWriter, o);
            else
                serializer.Serialize(xmlWriter, o, xsn);
            xmlWriter.Close();
        }
    }

    /// <summary>
    ///     Сериализатор класса в поток с флагами
    /// </summary>
    public static void SerializeToStream(object o, Stream stream, XmlSerializerNamespaces xsn, Encoding encoding,
        XmlSerializer serializer, XmlSerializationFlags flags)
    {
        // Strings are cleaned on a deep copy, so the caller's object is not changed.
        if (flags.HasFlag(XmlSerializationFlags.RemoveUnsupportedChars))
            o = StringCorrector.Clone4Serializing(o);

        SerializeToStream(o, stream, xsn, encoding, serializer, flags.HasFlag(XmlSerializationFlags.Indent));
    }

    /// <summary>
    ///     Сериализатор класса в поток с флагами
    /// </summary>
    public static void SerializeToStream(object o, Stream stream, XmlSerializerNamespaces xsn, Encoding encoding,
        XmlSerializationFlags flags = XmlSerializationFlags.None)
    {
        // The serializer comes from the runtime type, so a derived instance is serialized as its
        // own type.
        SerializeToStream(o, stream, xsn, encoding, GetSerializer(o.GetType()), flags);
    }

    /// <summary>
    ///     Сериализатор класса в файл
    /// </summary>
    public static void SerializeToFile(object o, string filename, XmlSerializerNamespaces xsn, Encoding encoding,
        XmlSerializationFlags flags = XmlSerializationFlags.None)
    {
        // Truncates or creates the file and holds it exclusively while writing.
        using (
            var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            SerializeToStream(o, fs, xsn, encoding, flags);
        }
    }

    /// <summary>
    ///     Сериализатор класса в файл
    /// </summary>
    public static void SerializeToFile(object o, string filename, XmlSerializerNamespaces xsn)
    {
        SerializeToFile(o, filename, xsn, null);
    }

    /// <summary>
    ///     Сериализатор класса в файл
    /// </summary>
    public static void SerializeToFile(object o, string filename, Encoding encoding)
    {
        SerializeToFile(o, filename, null, encoding);
    }

    /// <summary>
    ///     Сериализатор класса в файл
    /// </summary>
    public static void SerializeToFile(object o, string filename)
    {
        SerializeToFile(o, filename, null, null);
    }

    /// <summary>
    ///     Десериализатор XML из файла в объект
    /// </summary>
    public static T DeserializeFromFile<T>(string filename)
    {
        return DeserializeFromFile<T>(filename, GetSerializer(typeof(T)));
    }

    /// <summary>
    ///     Десериализатор XML из файла в объект
    /// </summary>
    public static T DeserializeFromFile<T>(string filename, XmlSerializer serializer)
    {
        // Reads the file with the same resolver and normalization settings as the string and
        // stream overloads.
        using (var xsr = new XmlTextReader(filename) {Normalization = false, XmlResolver = null})
        {
            var o = (T)serializer.Deserialize(xsr);
            xsr.Close();
            return o;
        }
    }
}
