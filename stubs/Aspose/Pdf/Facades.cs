// Stand-in for the commercial Aspose.Pdf library: the facades. PdfFileSignature removes signature fields with PDFsharp;
// PdfXmpMetadata reads and changes a Document's XMP properties (StandIn/XmpPacket.cs) as "prefix:name" pairs.
using System.Collections;
using Aspose.StandIn;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf.Facades
{
    public class PdfFileSignature : IDisposable
    {
        private PdfDocument _pdf;
        private XmpPacket _xmp;

        public PdfFileSignature() { }

        public void BindPdf(string inputFile)
        {
            _pdf = PdfReader.Open(new MemoryStream(File.ReadAllBytes(inputFile)), PdfDocumentOpenMode.Modify);
            _xmp = XmpPacket.Read(_pdf);
        }

        /// <summary>The full names of the signature fields (only those holding a signature when onlyActive).</summary>
        public IList<string> GetSignNames(bool onlyActive) =>
            Fields(_pdf.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields"), null, null)
                .Where(f => f.Type == "/Sig" && (!onlyActive || f.Field.Elements["/V"] != null))
                .Select(f => f.Name).ToList();

        /// <summary>Removes the signature field: from the form (or its parent field) and its widgets from the pages.</summary>
        public void RemoveSignature(string signName)
        {
            var acroForm = _pdf.Internals.Catalog.Elements.GetDictionary("/AcroForm");
            var found = Fields(acroForm?.Elements.GetArray("/Fields"), null, null).FirstOrDefault(f => f.Type == "/Sig" && f.Name == signName);
            if (found.Field == null)
                return;
            Remove(found.Owner, found.Field);
            var widgets = new List<PdfDictionary> { found.Field };
            var kids = found.Field.Elements.GetArray("/Kids");
            for (var i = 0; i < (kids?.Elements.Count ?? 0); i++)
                widgets.Add(kids.Elements.GetDictionary(i));
            foreach (var page in _pdf.Pages)
                foreach (var widget in widgets)
                    Remove(page.Elements.GetArray("/Annots"), widget);
            if (!GetSignNames(false).Any())
            {
                acroForm.Elements.Remove("/SigFlags");
                _pdf.Internals.Catalog.Elements.Remove("/Perms");
            }
        }

        /// <summary>Writes the PDF (keeping its XMP packet) to the file, also the one it was bound to.</summary>
        public void Save(string outputFile)
        {
            using var output = new MemoryStream();
            XmpPacket.Save(_pdf, output, _xmp.Properties.Count > 0 ? _xmp : null);
            File.WriteAllBytes(outputFile, output.ToArray());
        }

        public void Dispose() => _pdf?.Dispose();

        private static IEnumerable<(PdfDictionary Field, PdfArray Owner, string Name, string Type)> Fields(PdfArray fields, string parent, string type)
        {
            for (var i = 0; i < (fields?.Elements.Count ?? 0); i++)
            {
                var field = fields.Elements.GetDictionary(i);
                if (field == null)
                    continue;
                var partial = field.Elements.GetString("/T");
                var name = parent == null ? partial : partial.Length == 0 ? parent : parent + "." + partial;
                var fieldType = field.Elements.GetName("/FT");
                fieldType = fieldType.Length > 0 ? fieldType : type;
                yield return (field, fields, name, fieldType);
                foreach (var kid in Fields(field.Elements.GetArray("/Kids"), name, fieldType))
                    yield return kid;
            }
        }

        private static void Remove(PdfArray array, PdfDictionary item)
        {
            for (var i = (array?.Elements.Count ?? 0) - 1; i >= 0; i--)
            {
                if (ReferenceEquals(array.Elements.GetDictionary(i), item))
                    array.Elements.RemoveAt(i);
            }
        }
    }

    /// <summary>The XMP properties of the bound Document; changes reach the Document at once and are kept by its next save.</summary>
    public class PdfXmpMetadata : IEnumerable<KeyValuePair<string, XmpValue>>
    {
        private XmpPacket _packet;

        public PdfXmpMetadata() { }

        public void BindPdf(Aspose.Pdf.Document srcDoc) => _packet = srcDoc.Xmp;

        public string GetNamespaceURIByPrefix(string prefix) => _packet.Namespaces.TryGetValue(prefix, out var uri) ? uri : "";

        public void RegisterNamespaceURI(string prefix, string namespaceURI) => _packet.Namespaces[prefix] = namespaceURI;

        /// <summary>Adds the "prefix:name" property, or replaces its value.</summary>
        public void Add(string key, XmpValue value) => _packet.Set(key, value.Value);

        public void Close() => _packet = null;

        public IEnumerator<KeyValuePair<string, XmpValue>> GetEnumerator() =>
            _packet.Properties.Select(p => new KeyValuePair<string, XmpValue>(p.Key, new XmpValue(p.Value))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class XmpValue
    {
        internal string Value { get; }

        internal XmpValue(string value) => Value = value;
    }
}
