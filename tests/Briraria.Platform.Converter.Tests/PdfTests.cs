/*
 * Checks the PDF helpers end to end on files written by PdfInputs. It covers version and PDF/A
 * conversion through PdfHelper for paths, streams and Aspose documents, the font check that blocks
 * PDF/A, the search for stamp markers by PdfAnalizer, and Prepare2Pdf's attaching and info
 * properties. Results are read back with PdfPig for text, letters and render modes, and with
 * PDFsharp for the version, the info dictionary and form fields. xUnit builds a fresh instance for
 * each test, so each test gets its own temporary folder, which Dispose deletes.
 */
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Localization;
using Briraria.Platform.Converter.Types;
using PdfSharp.Pdf.IO;
using UglyToad.PdfPig.Core;
using PdfFormat = Briraria.Platform.Converter.Types.PdfFormat;
using PigDocument = UglyToad.PdfPig.PdfDocument;
using StampTarget = Briraria.Platform.Converter.Converters.TaskToPdf.PdfAnalizer.StampTarget;

namespace Briraria.Platform.Converter.Tests;

public class PdfTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("pdf-tests-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Temp(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// Lets a page's lines be written inline as a params list of tuples and passed on as one array.
    /// </summary>
    private static (double, double, string)[] Page(params (double, double, string)[] lines) => lines;

    [Fact]
    public void PdfHelperGivesTheRequestedVersionAndPdfA()
    {
        Assert.Equal(PdfVersion.v_1_6, PdfHelper.GetPdfVersion("1.6"));
        // A version string that is not recognised, such as "1.70", falls back to 1.4.
        Assert.Equal(PdfVersion.v_1_4, PdfHelper.GetPdfVersion("1.70"));
        Assert.Equal(Aspose.Pdf.PdfFormat.v_2_0, PdfHelper.GetAsposePdfVersion(PdfVersion.v_2_0));

        var file = PdfInputs.Write(Temp("file.pdf"), Page((72, 100, "Текст")));
        // The path overload rewrites the file in place. Version 14, together with pdfaid part 1
        // and conformance A in the XMP, shows a PDF/A-1a result.
        file.ConvertCollageToOtherPdfVersion(PdfFormat.PdfA, PdfVersion.v_1_4);
        Assert.Equal(14, PdfInputs.Version(file));
        Assert.Contains("<pdfaid:part>1</pdfaid:part>", PdfInputs.Xmp(file));
        Assert.Contains("<pdfaid:conformance>A</pdfaid:conformance>", PdfInputs.Xmp(file));

        var stream = new MemoryStream();
        stream.Write(File.ReadAllBytes(PdfInputs.Write(Temp("stream.pdf"), Page((72, 100, "Поток")))));
        stream.ConvertCollageToOtherPdfVersion(PdfFormat.Default, PdfVersion.v_1_5);
        // After the stream overload rewrites the stream, its position is back at 0, ready to be
        // read again.
        Assert.Equal(0, stream.Position);
        Assert.Equal(15, PdfReader.Open(stream, PdfDocumentOpenMode.Import).Version);

        using var document = new Aspose.Pdf.Document(file);
        using var output = new MemoryStream();
        // The Aspose document overload writes into the given stream. The Cyrillic text is checked
        // to survive the conversion.
        PdfHelper.ConvertCollageToOtherPdfVersion(document, output, PdfFormat.Default, PdfVersion.v_2_0);
        File.WriteAllBytes(Temp("document.pdf"), output.ToArray());
        Assert.Equal(20, PdfInputs.Version(Temp("document.pdf")));
        Assert.Contains("Текст", PigDocument.Open(output.ToArray()).GetPage(1).Text);
    }

    [Fact]
    public void PdfAConversionOfAnUnembeddedFontFailsWithoutValidationAndSubstitutesAfterIt()
    {
        var path = PdfInputs.WriteUnembedded(Temp("helvetica.pdf"));
        // The document is disposed before the path overload below rewrites the same file.
        using (var document = new Aspose.Pdf.Document(path))
        {
            var error = Assert.Throws<InvalidOperationException>(() =>
                PdfHelper.ConvertCollageToOtherPdfVersion(document, PdfFormat.PdfA, PdfVersion.v_1_4, false));
            Assert.StartsWith(ConverterLocalization.PdfToPdfAConvertError, error.Message);
            Assert.Contains("Helvetica", error.Message);
        }

        // The path overload succeeds on the same file, giving PDF/A-1 metadata.
        path.ConvertCollageToOtherPdfVersion(PdfFormat.PdfA, PdfVersion.v_1_4);
        Assert.Contains("<pdfaid:part>1</pdfaid:part>", PdfInputs.Xmp(path));
    }

    [Fact]
    public void FindStampTargetsGivesMarkerPositionsAndHidesTheMarkers()
    {
        var path = PdfInputs.Write(Temp("marks.pdf"),
            Page((100, 100, "Подпись [SIGNERSTAMP1]"), (300, 400, "[SIGNERDATE2]")),
            Page((50, 700, "[REGNUMSTAMP]")));
        // Builds a fresh array for each call because FindStampTargets records its findings on the
        // objects it is given. The arguments are the marker, the info key and, where given, a
        // signer number.
        StampTarget[] Targets() =>
            new[] { new StampTarget("[REGNUMSTAMP]", "RegNumXYP"), new("[SIGNERSTAMP1]", "SignXYP", 1), new("[SIGNERDATE2]", "SignDateXYP", 2) };

        var fromStream = Targets();
        using (var stream = File.OpenRead(path))
            PdfAnalizer.FindStampTargets(stream, fromStream);
        using var document = new Aspose.Pdf.Document(path);
        var fromDocument = Targets();
        PdfAnalizer.FindStampTargets(document, fromDocument);

        // The stream overload and the document overload report the same x:y:page positions.
        Assert.Equal(fromStream.Select(t => t.Targets.Single().XYP), fromDocument.Select(t => t.Targets.Single().XYP));
        var (reg, signer, date) = (fromStream[0].FirstTarget, fromStream[1].FirstTarget, fromStream[2].FirstTarget);
        Assert.Equal((50f, 2), (reg.X, reg.Page));
        // Y is measured from the bottom of an 842 pt page, so the marker drawn 700 pt from the top
        // gives 142, and the asserted band is 6 to 12 pt above that.
        Assert.InRange(reg.Y, 842 - 700 + 6, 842 - 700 + 12);
        Assert.Equal((300f, 1), (date.X, date.Page));
        Assert.InRange(date.Y, 842 - 400 + 6, 842 - 400 + 12);
        // The signer marker follows "Подпись " drawn from x 100, so its x falls past the word,
        // inside 140 to 170.
        Assert.InRange(signer.X, 140, 170);
        Assert.Equal(1, signer.Page);

        using var saved = new MemoryStream();
        // Saving shows that the document overload changed the document itself: the markers stay as
        // text but are no longer painted.
        document.Save(saved);
        using var pdf = PigDocument.Open(saved.ToArray());
        var letters = pdf.GetPages().SelectMany(p => p.Letters).ToList();
        Assert.Equal("Подпись [SIGNERSTAMP1][SIGNERDATE2][REGNUMSTAMP]", string.Concat(letters.Select(l => l.Value)));
        // Skip(8) passes the seven letters of "Подпись" and its space. Every marker letter after
        // that has render mode Neither, while the word itself stays filled.
        Assert.All(letters.Skip(8).Where(l => l.Value != " "), l => Assert.Equal(TextRenderingMode.Neither, l.RenderingMode));
        Assert.All(letters.Take(7), l => Assert.Equal(TextRenderingMode.Fill, l.RenderingMode));
    }

    [Fact]
    public void AttachAppendsAttachmentsWithoutSignaturesAndBlanksClearMarkedMarkers()
    {
        var main = PdfInputs.Write(Temp("main.pdf"), Page((72, 100, "Основной документ")));
        var signed = PdfInputs.Write(Temp("signed.pdf"), Page((72, 100, "Подписанное вложение")), Page((72, 100, "Вторая страница")));
        PdfInputs.AddSignature(signed, "Signature1");
        var marked = PdfInputs.Write(Temp("marked.pdf"), Page((72, 100, "Место [SIGNERSTAMP1] конец")));
        Assert.Equal(1, PdfInputs.SignatureFields(signed));

        // With no attachments the result is int.MaxValue.
        Assert.Equal(int.MaxValue, Prepare2Pdf.Attach(main, new List<string>(), null));
        Assert.Equal(1, Prepare2Pdf.Attach(main, new List<string> { signed, marked }, new List<string> { marked }));

        // Attach removes the signature field from the attachment file on disk, not only from the
        // copy inside main.
        Assert.Equal(0, PdfInputs.SignatureFields(signed));
        using var pdf = PigDocument.Open(main);
        // Attachments are appended after main's page in list order. The clear-marked file's marker
        // is gone from the extracted words.
        Assert.Equal(new[] { "Основной документ", "Подписанное вложение", "Вторая страница", "Место конец" },
            pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))));
        var end = pdf.GetPage(4).Letters.First(l => l.Value == "к");
        var original = PigDocument.Open(marked).GetPage(1).Letters.Last(l => l.Value == "к");
        // "к" in "конец" sits where it did in the source, to 2 decimal places, so the marker is
        // blanked without shifting the text that follows.
        Assert.Equal(original.StartBaseLine.X, end.StartBaseLine.X, 2);
    }

    [Fact]
    public void SetPdfPropertiesWritesStampPositionsKegelsAndPassportPropertiesIntoInfo()
    {
        var pdf = PdfInputs.Write(Temp("task.pdf"),
            Page((72, 100, "[REGNUMSTAMP] [REGDATESTAMP]"), (72, 300, "[SIGNERSTAMP1] [SIGNERDATE1] [SIGDT1]")),
            Page((72, 100, "Вложение [SIGNERSTAMP2]")));
        var xml = Temp("passport.xml");
        File.WriteAllText(xml, "<PASSPORT><CustomProperties><CustomProperty Name=\"Проект\" Value=\"ЫВАНОВ ИВАН\" /></CustomProperties>" +
                               "<SIGNERLIST><SignerInfo><SIGNERDUE>ДЛ-1</SIGNERDUE></SignerInfo><SignerInfo><SIGNERDUE>ДЛ-2</SIGNERDUE></SignerInfo></SIGNERLIST></PASSPORT>");

        // The 12 comes back below as /RegNumKegel and the 10 as each /SignDateKegel.
        var result = Prepare2Pdf.SetPdfProperties(xml, pdf, 1, PdfFormat.PdfA, PdfVersion.v_1_4, new Dictionary<string, string>(), 12, 0, 0, 10);

        Assert.Equal((1, 2, true, true, false), (result.SignCount, result.SignDateCount, result.RegNumStamp, result.RegDateStamp, result.RegNumDateStamp));
        // No temporary files are left in the folder beside the two inputs.
        Assert.Equal(new[] { "passport.xml", "task.pdf" }, Directory.GetFiles(_dir).Select(Path.GetFileName).Order());
        using (var document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
        {
            var info = document.Info.Elements;
            // Positions are stored as "x:y:page". Signer keys are suffixed with that signer's
            // SIGNERDUE from the passport, taken in SIGNERLIST order, so signer 2's stamp on page
            // 2 becomes "/SignXYP ДЛ-2".
            Assert.Matches(@"^72:[\d.,]+:1$", info.GetString("/RegNumXYP"));
            Assert.Matches(@"^[\d.,]+:[\d.,]+:1$", info.GetString("/RegDateXYP"));
            Assert.Matches(@"^72:[\d.,]+:1$", info.GetString("/SignXYP ДЛ-1"));
            Assert.Matches(@"^[\d.,]+:[\d.,]+:2$", info.GetString("/SignXYP ДЛ-2"));
            Assert.Matches(@"^[\d.,]+:[\d.,]+:1$", info.GetString("/SignDateXYP ДЛ-1"));
            // The same signer's second date marker (SIGDT1 beside SIGNERDATE1) is numbered on.
            Assert.Matches(@"^[\d.,]+:[\d.,]+:1$", info.GetString("/SignDateXYP ДЛ-1 1"));
            // A custom property becomes an info entry named after it, with its value recased word
            // by word: "ЫВАНОВ ИВАН" is stored as "Ыванов Иван".
            Assert.Equal(("12", "10", "10", "Ыванов Иван"),
                (info.GetString("/RegNumKegel"), info.GetString("/SignDateKegel ДЛ-1"), info.GetString("/SignDateKegel ДЛ-1 1"), info.GetString("/Проект")));
            Assert.Equal(14, document.Version);
            Assert.Equal(2, document.PageCount);
        }
        Assert.Contains("<pdfaid:conformance>A</pdfaid:conformance>", PdfInputs.Xmp(pdf));
    }
}
