/*
 * Builds small PDFs for the tests and reads back what the tests check. Write, WriteUnembedded and
 * AddSignature produce inputs on disk: text drawn through PDFsharp, a hand-made page whose font is
 * not embedded, and a signature field added to an existing file. SignatureFields, Xmp and Version
 * open a file for import only and report one fact about it. The single shared state is PDFsharp's
 * process-wide font resolver, which Write installs once, under FontLock, so that tests running in
 * parallel set it only one time.
 */
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Briraria.Platform.Converter.Tests;

/// <summary>Test PDFs written with PDFsharp, and what the tests read back from PDFs.</summary>
internal static class PdfInputs
{
    /// <summary>
    /// Guards the one-time install of the process-wide PDFsharp font resolver when several tests
    /// call Write at once.
    /// </summary>
    private static readonly object FontLock = new();

    /// <summary>One page per array: each line's text drawn in DejaVu Sans 12 pt with its baseline at (x, y from the top).</summary>
    public static string Write(string path, params (double X, double Y, string Text)[][] pages)
    {
        // The ??= keeps whichever resolver is already installed, so only the first call across all
        // tests sets it.
        lock (FontLock)
            GlobalFontSettings.FontResolver ??= new DejaVu();
        // Unicode encoding lets the Cyrillic test texts be written with the font's own glyphs
        // rather than a single-byte code page.
        var font = new XFont("DejaVu Sans", 12, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
        using var document = new PdfDocument();
        foreach (var lines in pages)
        {
            // XGraphics measures y downward from the top of the page, so a line at y 100 has its
            // baseline 100 pt below the top edge.
            using var gfx = XGraphics.FromPdfPage(document.AddPage());
            foreach (var (x, y, text) in lines)
                gfx.DrawString(text, font, XBrushes.Black, x, y);
        }
        document.Save(path);
        return path;
    }

    /// <summary>A one-page PDF showing "Hello" in Helvetica, a font it does not embed.</summary>
    public static string WriteUnembedded(string path)
    {
        // The page is assembled from raw PDF objects, so the font dictionary gets no font file and
        // is only referenced by name.
        using var document = new PdfDocument();
        var page = document.AddPage();
        var font = new PdfDictionary(document);
        font.Elements.SetName("/Type", "/Font");
        font.Elements.SetName("/Subtype", "/Type1");
        font.Elements.SetName("/BaseFont", "/Helvetica");
        // The font has to be an indirect object before SetReference on the next dictionary can
        // point at it.
        document.Internals.AddObject(font);
        var fonts = new PdfDictionary(document);
        fonts.Elements.SetReference("/F1", font);
        page.Resources.Elements["/Font"] = fonts;
        // Raw content operators in PDF user space, where y grows upward: "Hello" is set in the
        // font /F1 at 12 pt, 72 pt from the left and 720 pt above the bottom.
        page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("BT /F1 12 Tf 72 720 Td (Hello) Tj ET"));
        document.Save(path);
        return path;
    }

    /// <summary>Adds a signed signature field (with its widget on page 1) to the PDF.</summary>
    public static void AddSignature(string path, string name)
    {
        // Modify mode rewrites the same file in place at the Save below.
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
        var signature = new PdfDictionary(document);
        signature.Elements.SetName("/Type", "/Sig");
        signature.Elements.SetName("/Filter", "/Adobe.PPKLite");
        signature.Elements["/Contents"] = new PdfString(new string('\0', 16));
        document.Internals.AddObject(signature);
        // A single dictionary serves as both the form field (/FT) and its widget annotation
        // (/Subtype), with a zero-size /Rect and /P pointing to page 1.
        var field = new PdfDictionary(document);
        field.Elements.SetName("/FT", "/Sig");
        field.Elements.SetName("/Subtype", "/Widget");
        field.Elements.SetString("/T", name);
        field.Elements.SetReference("/V", signature);
        field.Elements["/Rect"] = new PdfArray(document, new PdfInteger(0), new PdfInteger(0), new PdfInteger(0), new PdfInteger(0));
        field.Elements.SetReference("/P", document.Pages[0]);
        document.Internals.AddObject(field);
        // Replaces page 1's /Annots and the catalog's /AcroForm outright, so after this call the
        // field is the only annotation and the only form field.
        document.Pages[0].Elements["/Annots"] = new PdfArray(document, field.Reference);
        var form = new PdfDictionary(document);
        form.Elements["/Fields"] = new PdfArray(document, field.Reference);
        form.Elements.SetInteger("/SigFlags", 3);
        document.Internals.Catalog.Elements["/AcroForm"] = form;
        document.Save(path);
    }

    /// <summary>The signature fields of the PDF's form.</summary>
    public static int SignatureFields(string path)
    {
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        var fields = document.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields");
        // Counts the /Fields entries whose /FT is /Sig and returns 0 when there is no /AcroForm or
        // no /Fields. The lambda touches fields only when the count is above zero, so fields is
        // never null there.
        return Enumerable.Range(0, fields?.Elements.Count ?? 0).Count(i => fields.Elements.GetDictionary(i).Elements.GetName("/FT") == "/Sig");
    }

    /// <summary>The PDF's XMP packet as text.</summary>
    public static string Xmp(string path)
    {
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        // Expects the catalog to hold a /Metadata stream. Its decoded bytes are read as UTF-8 so
        // tests can search the XMP for pdfaid entries.
        return Encoding.UTF8.GetString(document.Internals.Catalog.Elements.GetDictionary("/Metadata").Stream.UnfilteredValue);
    }

    /// <summary>
    /// Returns the header version as an integer, such as 14 for PDF 1.4 or 20 for PDF 2.0, which is
    /// the form the tests compare against.
    /// </summary>
    public static int Version(string path)
    {
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        return document.Version;
    }

    private sealed class DejaVu : IFontResolver
    {
        /// <summary>
        /// Every family name resolves to DejaVu Sans or its bold face. Italic is passed as the flag
        /// asking PDFsharp to simulate it.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new(isBold ? "DejaVuSans-Bold" : "DejaVuSans", false, isItalic);

        /// <summary>
        /// Reads the face from the system DejaVu folder, so the tests that draw text need those
        /// .ttf files present at that path.
        /// </summary>
        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
    }
}
