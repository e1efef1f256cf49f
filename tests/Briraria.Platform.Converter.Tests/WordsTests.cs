/*
 * Runs the Word and HTML to PDF converters and the template filler against small documents built
 * in a temporary folder, then checks the results by reading them back. PdfPig reads back the PDF
 * text, and the Open XML SDK reads back the filled .docx, including its variables and settings.
 * Each test instance gets its own directory, created when the field is set and deleted with all
 * its contents in Dispose, so tests never share files. The WordInputs helpers, imported
 * statically, build the input .docx, passport and image files.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.Logging.Abstractions;
using static Briraria.Platform.Converter.Tests.WordInputs;
using PdfFormat = Briraria.Platform.Converter.Types.PdfFormat;
using PdfVersion = Briraria.Platform.Converter.Types.PdfVersion;

namespace Briraria.Platform.Converter.Tests;

/// <summary>
/// xUnit creates a fresh instance per test and calls Dispose after it, so each test starts with an
/// empty directory.
/// </summary>
public sealed class WordsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("words").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string In(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// Joins every word of every page with single spaces, so assertions can match phrases that span
    /// table cells, such as "Ячейка А1 Ячейка Б1".
    /// </summary>
    private static string PdfText(string path)
    {
        using var pdf = UglyToad.PdfPig.PdfDocument.Open(path);
        return string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }

    [Fact]
    public void WordFileBecomesPdfOnlyWhenDoneAndNeverOverAnExistingOne()
    {
        var docx = Docx(In("letter.docx"), false,
            P(R("Уважаемый Иван Петрович!", bold: true)),
            new Table(new TableGrid(new GridColumn { Width = "4800" }, new GridColumn { Width = "4800" }),
                new TableRow(new TableCell(P(R("Ячейка А1"))), new TableCell(P(R("Ячейка Б1"))))));
        var output = In("letter.pdf");

        AsposeWordConverter.Convert(NullLogger.Instance, docx, output, false, PdfFormat.PdfA, PdfVersion.v_1_7, 50, true, _dir);

        var text = PdfText(output);
        Assert.Contains("Уважаемый Иван Петрович!", text);
        Assert.Contains("Ячейка А1 Ячейка Б1", text);
        // The raw PDF bytes are read as text to find the PDF/A conformance entry in the embedded
        // XMP metadata; PdfPig's word extraction would not show it.
        Assert.Contains("pdfaid:conformance>A<", File.ReadAllText(output));

        // The first output is kept so the failing second call can be shown to leave it byte for
        // byte unchanged.
        var before = File.ReadAllBytes(output);
        // This call differs from the later successful one only in its fourth argument (false
        // here), and it must throw because the output already exists.
        Assert.Throws<Exception>(() =>
            AsposeWordConverter.Convert(NullLogger.Instance, docx, output, false, PdfFormat.Default, PdfVersion.v_1_7, 0, false, null));
        // A failed conversion must not leave a ".tmp" file next to the target.
        Assert.False(File.Exists(output + ".tmp"));
        Assert.Equal(before, File.ReadAllBytes(output));

        // With the fourth argument true the existing PDF is replaced, and because the default
        // format is requested this time, the PDF/A metadata disappears.
        AsposeWordConverter.Convert(NullLogger.Instance, docx, output, true, PdfFormat.Default, PdfVersion.v_1_7, 0, false, null);
        Assert.DoesNotContain("pdfaid", File.ReadAllText(output));
    }

    [Fact]
    public void HtmlFileBecomesPdfThroughWords()
    {
        File.WriteAllText(In("page.html"), "<html><head><title>Не текст</title></head><body><h1>Заголовок</h1>" +
                                           "<p>Текст <b>жирный</b> &amp; <i>курсив</i></p><table><tr><td>Иван</td><td>Москва</td></tr></table></body></html>");

        AsposeHtmlConverter.ConvertByWord(NullLogger.Instance, In("page.html"), In("page.pdf"), false, PdfFormat.Default, PdfVersion.v_1_7, 0);

        var text = PdfText(In("page.pdf"));
        Assert.Contains("Заголовок Текст жирный & курсив Иван Москва", text);
        // The head's title must not reach the page text; only body content is rendered.
        Assert.DoesNotContain("Не текст", text);
    }

    [Fact]
    public void TemplateIsFilledFromThePassport()
    {
        var template = Template(In("template.docx"));
        var xml = Passport(In("passport.xml"));
        // A 120 by 60 image is placed in the working folder before the run; the test below expects
        // exactly one drawing and one image part in the result.
        Png(In("stamp_corner.png"), 120, 60);

        // Run fills the loaded template from the passport XML, saves the .docx to the given path
        // and returns flags describing which stamp and signer layouts it found.
        var result = Prepare2Docx.Run(new Aspose.Words.Document(template), xml, In("filled.docx"), new Aspose.Words.Saving.PdfSaveOptions());

        Assert.True(result.ListSignersStamps);
        Assert.False(result.ListSignersStampsDates);
        Assert.True(result.RegNumStamp && result.RegDateStamp);
        Assert.False(result.RegNumDateStamp || result.FacsimileSign);

        using var package = WordprocessingDocument.Open(In("filled.docx"), false);
        var body = package.MainDocumentPart!.Document.Body!;
        var paragraphs = body.Elements<Paragraph>().Select(p => p.InnerText).ToList();
        Assert.Contains("Исх. 2-2301/1679 от 15.12.2015", paragraphs);
        Assert.Contains("ООО «Ромашка»", paragraphs);
        Assert.Contains("Директор Иванов И.И.", paragraphs);
        Assert.Contains("О поставке оборудования", paragraphs);
        Assert.Contains("Особая отметка", paragraphs);
        Assert.Contains("Петров П.П.", paragraphs.Single(p => p.Contains("+7 495")));
        // Every bookmark in the template must be removed once it has been filled.
        Assert.Empty(body.Descendants<BookmarkStart>());

        // the signers and addressees beyond the template's slots come as rows, in the anchor run's formatting
        var rows = body.Elements<Table>().SelectMany(t => t.Elements<TableRow>()).Select(r => r.InnerText).ToList();
        Assert.Equal(["Смирнову В.В.г. Москва, ул. Ленина, 1", "Главный инженерСидоров С.С.", "[SIGNERSTAMP2]",
            "Главный бухгалтерКузнецова А.А.", "[SIGNERSTAMP3]"], rows);
        Assert.NotNull(body.Descendants<Run>().First(r => r.InnerText == "Главный инженер").RunProperties?.Bold);
        // The extra stamp row must carry a fixed row height of 1701 in its row properties.
        Assert.Equal("1701", body.Descendants<TableRow>().First(r => r.InnerText == "[SIGNERSTAMP2]").TableRowProperties!
            .GetFirstChild<TableRowHeight>()!.Val!.Value.ToString());

        // markers: white placeholders, their sizes in the variables
        foreach (var marker in new[] { "[REGNUMSTAMP]", "[REGDATESTAMP]", "[SIGNERSTAMP1]", "[SIGDT1]", "[SIGNERSTAMP3]" })
            Assert.Equal("FFFFFF", body.Descendants<Run>().Single(r => r.InnerText == marker).RunProperties!.Color!.Val!.Value);
        // Font sizes for the stamps are stored as document variables, one of them with a numbered
        // duplicate name, and change tracking must be switched on in the settings.
        var settings = package.MainDocumentPart.DocumentSettingsPart!.Settings!;
        var variables = settings.Descendants<DocumentVariable>().ToDictionary(v => v.Name!.Value!, v => v.Val!.Value);
        Assert.Equal("14", variables["RegNumKegel"]);
        Assert.Equal("14", variables["RegNumKegel 1"]);
        Assert.Equal("11", variables["RegDateKegel"]);
        Assert.Equal("9", variables["SignDateKegel"]);
        Assert.NotNull(settings.GetFirstChild<TrackRevisions>());

        Assert.Single(body.Descendants<Drawing>());
        Assert.Single(package.MainDocumentPart.ImageParts);
    }

    [Fact]
    public void DateTableGoesToAStreamAndATaskWithoutPassportRuns()
    {
        // The second argument selects a template variant that uses the signer list with dates,
        // which flips the two list flags compared with the previous test.
        var template = Template(In("template.docx"), "LISTSIGNERSSTAMPSDATES");
        var xml = Passport(In("passport.xml"));
        using var output = new MemoryStream();

        var result = Prepare2Docx.Run(new Aspose.Words.Document(template), xml, output, new Aspose.Words.Saving.PdfSaveOptions());

        Assert.True(result.ListSignersStampsDates);
        Assert.False(result.ListSignersStamps);
        // The stream must be rewound after Run writes to it, and again before Aspose reads it, or
        // both readers would start at its end.
        output.Position = 0;
        using (var package = WordprocessingDocument.Open(output, false))
        {
            var rows = package.MainDocumentPart!.Document.Body!.Descendants<TableRow>().Select(r => r.InnerText).ToList();
            Assert.Contains("Главный инженерСидоров С.С.", rows);
            Assert.Contains("[SIGNERDATE3][SIGNERSTAMP3]", rows);
        }
        output.Position = 0;
        Assert.Contains("SignDateKegel", new Aspose.Words.Document(output).Variables.Select(v => v.Key));

        // With a null passport, the stamp markers stay, the bracketed placeholders are removed and
        // no signer or addressee table is created.
        var bare = Prepare2Docx.Run(new Aspose.Words.Document(template), null, In("bare.docx"), new Aspose.Words.Saving.PdfSaveOptions());

        Assert.True(bare.ListSignersStampsDates && bare.RegNumStamp);
        using var filled = WordprocessingDocument.Open(In("bare.docx"), false);
        var text = filled.MainDocumentPart!.Document.Body!.InnerText;
        Assert.Contains("[REGNUMSTAMP]", text);
        Assert.DoesNotContain("[исполнитель]", text);
        Assert.DoesNotContain("[должность]", text);
        Assert.Empty(filled.MainDocumentPart.Document.Body!.Descendants<Table>());
    }
}
