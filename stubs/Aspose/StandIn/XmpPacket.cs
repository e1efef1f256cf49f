// Stand-in for the commercial Aspose libraries: the XMP metadata packet of a PDF (catalog /Metadata), read and written
// as simple "prefix:name" properties. Used by Pdf's PdfXmpMetadata and by every PDF/A identification the stand-in writes.
using System.Text;
using System.Xml.Linq;
using PdfSharp.Pdf;

namespace Aspose.StandIn;

internal sealed class XmpPacket
{
    private static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
    private static readonly XNamespace Meta = "adobe:ns:meta/";

    /// <summary>Prefix to namespace URI.</summary>
    public Dictionary<string, string> Namespaces { get; } = new()
    {
        ["dc"] = "http://purl.org/dc/elements/1.1/",
        ["xmp"] = "http://ns.adobe.com/xap/1.0/",
        ["pdf"] = "http://ns.adobe.com/pdf/1.3/",
        ["pdfaid"] = "http://www.aiim.org/pdfa/ns/id/",
    };

    /// <summary>"prefix:name" to value, in document order.</summary>
    public List<KeyValuePair<string, string>> Properties { get; } = new();

    public static XmpPacket Read(PdfDocument document)
    {
        var packet = new XmpPacket();
        var metadata = document.Internals.Catalog.Elements.GetDictionary("/Metadata");
        var bytes = metadata?.Stream?.UnfilteredValue;
        if (bytes == null || bytes.Length == 0)
            return packet;
        var text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        var start = text.IndexOf("<x:xmpmeta", StringComparison.Ordinal);
        if (start < 0)
            start = text.IndexOf("<rdf:RDF", StringComparison.Ordinal);
        var end = text.LastIndexOf("<?xpacket end", StringComparison.Ordinal);
        if (start < 0)
            return packet;
        var root = XElement.Parse(end > start ? text[start..end] : text[start..]);
        foreach (var description in root.DescendantsAndSelf(Rdf + "Description"))
        {
            foreach (var attribute in description.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    packet.Namespaces[attribute.Name.LocalName] = attribute.Value;
                    continue;
                }
                if (attribute.Name.Namespace == Rdf || attribute.Name.Namespace == XNamespace.None)
                    continue;
                packet.Set(packet.Key(description, attribute.Name), attribute.Value);
            }
            foreach (var property in description.Elements())
            {
                var items = property.Descendants(Rdf + "li").Select(li => li.Value).ToList();
                packet.Set(packet.Key(property, property.Name), items.Count > 0 ? string.Join("; ", items) : property.Value);
            }
        }
        return packet;
    }

    private string Key(XElement scope, XName name)
    {
        var prefix = scope.GetPrefixOfNamespace(name.Namespace)
                     ?? Namespaces.FirstOrDefault(n => n.Value == name.NamespaceName).Key;
        if (prefix != null)
            Namespaces[prefix] = name.NamespaceName;
        return (prefix ?? "ns") + ":" + name.LocalName;
    }

    /// <summary>Sets (or adds) the property "prefix:name".</summary>
    public void Set(string key, string value)
    {
        var index = Properties.FindIndex(p => p.Key == key);
        if (index >= 0)
            Properties[index] = new(key, value);
        else
            Properties.Add(new(key, value));
    }

    public string Get(string key) => Properties.FirstOrDefault(p => p.Key == key).Value;

    /// <summary>The packet as XML, wrapped in its xpacket processing instructions.</summary>
    public string ToXml()
    {
        var description = new XElement(Rdf + "Description", new XAttribute(Rdf + "about", ""));
        foreach (var (key, value) in Properties)
        {
            var colon = key.IndexOf(':');
            var prefix = colon > 0 ? key[..colon] : "ns";
            var uri = Namespaces.TryGetValue(prefix, out var u) ? u : "http://ns.example/" + prefix + "/";
            Namespaces[prefix] = uri;
            if (description.Attribute(XNamespace.Xmlns + prefix) == null)
                description.Add(new XAttribute(XNamespace.Xmlns + prefix, uri));
            description.Add(new XElement(XNamespace.Get(uri) + key[(colon + 1)..], value ?? ""));
        }
        var root = new XElement(Meta + "xmpmeta", new XAttribute(XNamespace.Xmlns + "x", Meta.NamespaceName),
            new XElement(Rdf + "RDF", new XAttribute(XNamespace.Xmlns + "rdf", Rdf.NamespaceName), description));
        return "<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n" + root + "\n<?xpacket end=\"w\"?>";
    }

    /// <summary>Marks the packet as PDF/A (part and conformance, e.g. 1 and "A").</summary>
    public void MarkPdfA(int part, string conformance)
    {
        Set("pdfaid:part", part.ToString());
        Set("pdfaid:conformance", conformance);
    }

    /// <summary>
    /// Saves the document to the stream. PDFsharp writes an XMP packet of its own on every save, so when a packet is given
    /// it is written after that, as an incremental update that redefines the metadata object.
    /// </summary>
    public static void Save(PdfDocument document, Stream output, XmpPacket packet)
    {
        using var saved = new MemoryStream();
        document.Save(saved, false);
        var bytes = saved.ToArray();
        var reference = document.Internals.Catalog.Elements.GetReference("/Metadata");
        if (packet != null && reference != null)
            bytes = AppendMetadata(bytes, reference.ObjectNumber, Encoding.UTF8.GetBytes(packet.ToXml()));
        output.Write(bytes, 0, bytes.Length);
    }

    private static byte[] AppendMetadata(byte[] pdf, int objectNumber, byte[] xml)
    {
        var text = Encoding.Latin1.GetString(pdf);
        var startxref = text.LastIndexOf("startxref", StringComparison.Ordinal);
        var previous = long.Parse(text[(startxref + 9)..].Trim().Split('\n', '\r')[0].Trim());
        var trailerStart = text.LastIndexOf("trailer", startxref, StringComparison.Ordinal);
        var trailer = text[(trailerStart + 7)..startxref].Trim();
        trailer = System.Text.RegularExpressions.Regex.Replace(trailer, @"/Prev\s+\d+", "");
        trailer = $"<< /Prev {previous} " + trailer.Trim()[2..];

        using var result = new MemoryStream();
        result.Write(pdf);
        void Write(string s) => result.Write(Encoding.Latin1.GetBytes(s));
        if (pdf[^1] != '\n')
            Write("\n");
        var objectOffset = result.Length;
        Write($"{objectNumber} 0 obj\n<< /Type /Metadata /Subtype /XML /Length {xml.Length} >>\nstream\n");
        result.Write(xml);
        Write("\nendstream\nendobj\n");
        var xrefOffset = result.Length;
        Write($"xref\n0 1\n0000000000 65535 f\r\n{objectNumber} 1\n{objectOffset:D10} 00000 n\r\n");
        Write($"trailer\n{trailer}\nstartxref\n{xrefOffset}\n%%EOF\n");
        return result.ToArray();
    }
}
