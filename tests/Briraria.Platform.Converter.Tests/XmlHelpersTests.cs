/*
 * Checks the passport reader and two XML serialization helpers. The passport is read both from a
 * file and from a stream. The tests cover serializer options for indentation and for removing
 * characters that XML cannot hold, with writing to files, streams and strings. They also check
 * that a serializer built with attribute overrides is reused instead of being regenerated on each
 * call. Temporary files get unique names and are deleted in finally blocks.
 */
using System.Text;
using System.Xml.Serialization;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Helpers;

namespace Briraria.Platform.Converter.Tests;

public class XmlHelpersTests
{
    /// <summary>
    /// The passport has no SIGNERDATELIST or OTHERBOOKMARKLIST elements, so the test can check that
    /// lists missing from the XML come back empty, not null.
    /// </summary>
    private const string Passport =
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><PASSPORT>" +
        "<CustomProperties><CustomProperty Name=\"DocKind\" Value=\"Письмо\" /></CustomProperties>" +
        "<ANNOTATION>О поставке</ANNOTATION><REFNUMDATE>2-2301/1679 от 15.12.2015</REFNUMDATE>" +
        "<SIGNERLIST><SignerInfo><SIGNERPOST>Директор</SIGNERPOST><SIGNERNAME>Иванов И.И.</SIGNERNAME></SignerInfo></SIGNERLIST>" +
        "<ADDRLIST><AddrInfo><ADDRORG>ООО Ромашка</ADDRORG></AddrInfo></ADDRLIST></PASSPORT>";

    /// <summary>
    /// Notes starts as an empty list, while Tags and Marks stay null unless set, so one type covers
    /// both list and array members.
    /// </summary>
    public class Card
    {
        public string Name { get; set; }
        public List<string> Notes { get; set; } = new List<string>();
        public string[] Tags { get; set; }
        public int[] Marks { get; set; }
    }

    [Fact]
    public void PassportIsReadFromPathAndStreamAndMissingListsStartEmpty()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        File.WriteAllText(path, Passport, Encoding.UTF8);
        try
        {
            var fromPath = PassportHelper.ReadXml(path);
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(Passport));
            var fromStream = PassportHelper.ReadXml(stream);

            foreach (var passport in new[] { fromPath, fromStream })
            {
                Assert.Equal("О поставке", passport.ANNOTATION);
                Assert.Equal("Иванов И.И.", passport.SIGNERLIST.Single().SIGNERNAME);
                Assert.Equal("ООО Ромашка", passport.ADDRLIST.Single().ADDRORG);
                Assert.Equal(("DocKind", "Письмо"), (passport.CustomProperties[0].Name, passport.CustomProperties[0].Value));
                Assert.Empty(passport.SIGNERDATELIST);
                Assert.Empty(passport.OTHERBOOKMARKLIST);
            }
            // A passport created in code must also start with empty lists.
            Assert.Empty(new TaskPassport().SIGNERLIST);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void XmlHelperWritesFileStreamAndStringAndBuildsAnOverridesSerializerOnce()
    {
        var card = new Card { Name = "Карточка", Notes = { "первая" } };
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        // The file is given other content first; afterwards it must hold only the new XML, which
        // is parsed back below.
        File.WriteAllText(path, "old content that must go");
        try
        {
            XmlHelper.SerializeToXmlFile(XmlSerializationFlags.Indent, null, path, card);
            var file = File.ReadAllText(path);
            // Indent puts line breaks into the output; the None call on the stream below must
            // produce none.
            Assert.Contains("\n", file);
            Assert.Equal("Карточка", XmlSerializationHelper.DeserializeFromXml<Card>(file).Name);
        }
        finally
        {
            File.Delete(path);
        }
        // A path made only of whitespace is rejected with ArgumentException before any writing.
        Assert.Throws<ArgumentException>(() => XmlHelper.SerializeToXmlFile(XmlSerializationFlags.None, null, " ", card));

        using var stream = new MemoryStream();
        XmlHelper.SerializeToStream(XmlSerializationFlags.None, null, stream, card);
        Assert.DoesNotContain("\n", Encoding.UTF8.GetString(stream.ToArray()));
        stream.Position = 0;
        Assert.Equal("первая", XmlSerializationHelper.DeserializeFromStream<Card>(stream).Notes.Single());

        // A character outside the basic plane is a valid surrogate pair: cleaning keeps it.
        var wide = new Card { Name = "a\U0001F600b" };
        Assert.Contains("<Name>a\U0001F600b</Name>", XmlHelper.SerializeToXmlString(XmlSerializationFlags.RemoveUnsupportedChars, null, wide));

        // With overrides, the serializer (and the assembly it generates) is built once for the same overrides.
        var overrides = new XmlAttributeOverrides();
        XmlHelper.SerializeToXmlString(XmlSerializationFlags.None, overrides, card);
        // Each XmlSerializer built with overrides normally generates a new dynamic assembly, so an
        // unchanged count after three more calls shows the serializer was cached.
        var generated = GeneratedCardSerializers();
        XmlHelper.SerializeToXmlString(XmlSerializationFlags.None, overrides, card);
        XmlHelper.SerializeToStream(XmlSerializationFlags.None, overrides, new MemoryStream(), card);
        Assert.Equal(generated, GeneratedCardSerializers());
    }

    /// <summary>
    /// Counts loaded dynamic assemblies that contain the generated writer type for Card.
    /// </summary>
    private static int GeneratedCardSerializers() =>
        AppDomain.CurrentDomain.GetAssemblies().Count(a => a.IsDynamic && a.GetTypes().Any(t => t.Name == "XmlSerializationWriterCard"));

    [Fact]
    public void SerializationHelperCleansAControlCharacterCopyOnlyWhenAsked()
    {
        var card = new Card { Name = " \u0001Иван\u0007 ", Notes = { "\u0002строка\r\n" }, Tags = new[] { "\u0003тег " }, Marks = new[] { 5 } };
        // Code page 1251 is not available on .NET Core until the code pages provider is
        // registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        // With RemoveUnsupportedChars, control characters and surrounding whitespace are dropped
        // from strings in properties, lists and arrays, while the int array is kept.
        var xml = XmlSerializationHelper.SerializeToXml(card, null, Encoding.GetEncoding(1251), XmlSerializationFlags.RemoveUnsupportedChars);
        var back = XmlSerializationHelper.DeserializeFromXml<Card>(xml);
        Assert.Equal("Иван", back.Name);
        Assert.Equal("строка", back.Notes.Single());
        Assert.Equal(("тег", 5), (back.Tags.Single(), back.Marks.Single()));
        // The cleaning works on a copy: the original card still holds its control characters and
        // spaces.
        Assert.Equal((" \u0001Иван\u0007 ", "\u0003тег "), (card.Name, card.Tags[0]));

        // Without the cleaning flag, the control characters make serialization throw.
        Assert.ThrowsAny<Exception>(() => XmlSerializationHelper.SerializeToXml(card));

        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        try
        {
            XmlSerializationHelper.SerializeToFile(new Card { Name = "Файл" }, path);
            Assert.Equal("Файл", XmlSerializationHelper.DeserializeFromFile<Card>(path).Name);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
