/*
 * Runs TaskConverter.Convert end to end on a letter template and passport from WordInputs, plus
 * PDF attachments from PdfInputs. The first test checks the filled DOCX, the PDF with its hidden
 * markers and appended attachments, the stamp positions and properties in the PDF info, and the
 * rule against overwriting. The second test runs with no passport and checks the .woss file, PDF/A
 * output, and that no PDF is made when the output name has another extension. Each test writes
 * into its own temporary folder.
 */
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Types;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.Logging.Abstractions;
using PdfSharp.Pdf.IO;
using UglyToad.PdfPig.Core;
using PigDocument = UglyToad.PdfPig.PdfDocument;

namespace Briraria.Platform.Converter.Tests;

public sealed class TaskTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("task-tests-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string In(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// Builds a TaskContainer from the input and output paths. A null passport or DOCX output is
    /// passed through as given.
    /// </summary>
    private static TaskContainer Task(string input, string xml, string docx, string pdf) =>
        new() { Input = new InputFiles { InputFile = input, InputXmlPassport = xml }, Output = new OutputFiles { OutputDocxFile = docx, OutputPdfFile = pdf } };

    [Fact]
    public void TaskFillsTheTemplateAppendsAttachmentsAndWritesStampPositions()
    {
        var template = WordInputs.Template(In("template.docx"));
        var xml = WordInputs.Passport(In("passport.xml"));
        var signed = PdfInputs.Write(In("signed.pdf"), new[] { (72.0, 100.0, "Подписанное вложение") });
        PdfInputs.AddSignature(signed, "Signature1");
        var marked = PdfInputs.Write(In("marked.pdf"), new[] { (72.0, 100.0, "Место [SIGNERSTAMP1] конец") });
        var task = Task(template, xml, In("letter.docx"), In("letter.pdf"));
        task.AttachFiles.AddRange(new[] { signed, marked });
        // Only the listed file has its markers blanked and left out of the stamp positions.
        task.ClearMarkPdfFiles.Add(marked);

        TaskConverter.Convert(NullLogger.Instance, task, true, PdfFormat.Default, PdfVersion.v_1_7, 0, true, _dir);

        using (var docx = WordprocessingDocument.Open(In("letter.docx"), false))
        {
            Assert.Contains("О поставке оборудования", docx.MainDocumentPart!.Document.Body!.InnerText);
            // The signers the template has no slot for get a stamp row: the stamp's cell across, then one of no width.
            var stampRow = docx.MainDocumentPart.Document.Body.Descendants<TableRow>().Single(r => r.InnerText.Contains("[SIGNERSTAMP2]"));
            Assert.Equal(new[] { "5000", "0" }, stampRow.Elements<TableCell>().Select(c => c.TableCellProperties?.TableCellWidth?.Width?.Value));
        }
        using (var pig = PigDocument.Open(In("letter.pdf")))
        {
            var pages = pig.GetPages().Select(p => string.Concat(p.Letters.Select(l => l.Value))).ToList();
            Assert.Contains("О поставке оборудования", pages[0]);
            // On page 1 the SIGDT1 date marker is still in the text but is not painted.
            var painted = string.Concat(pig.GetPage(1).Letters.Where(l => l.RenderingMode != TextRenderingMode.Neither).Select(l => l.Value));
            Assert.DoesNotContain("[SIGDT1]", painted);
            // The attachments take the last two pages in the order they were added. Spaces are
            // removed because the letters are joined without the word breaks.
            Assert.Equal("Подписанноевложение", pages[^2].Replace(" ", ""));
            Assert.Equal("Местоконец", pages[^1].Replace(" ", ""));
        }
        using (var pdf = PdfReader.Open(In("letter.pdf"), PdfDocumentOpenMode.Import))
        {
            var info = pdf.Info.Elements;
            Assert.Matches(@"^[\d.,]+:[\d.,]+:1$", info.GetString("/RegNumXYP"));
            Assert.Matches(@"^[\d.,]+:[\d.,]+:1$", info.GetString("/RegDateXYP"));
            // The template's signer marker is reported; the clear-marked attachment's is not.
            Assert.Matches(@"^[\d.,]+:[\d.,]+:1$", info.GetString("/SignXYP 1"));
            Assert.Matches(@"^[\d.,]+:[\d.,]+:1$", info.GetString("/SignDateXYP 1"));
            // The template's [номер] run is 28 half-points, which is 14 pt and comes back as
            // /RegNumKegel "14". /DocKind comes from the passport's custom property.
            Assert.Equal(("14", "Письмо"), (info.GetString("/RegNumKegel"), info.GetString("/DocKind")));
        }
        Assert.Equal(0, PdfInputs.SignatureFields(signed));
        // With a passport and stamp markers present, no .woss file is written next to the output.
        Assert.False(File.Exists(In("letter.woss")));

        // The outputs are there now: only overwrite lets a second run replace them.
        Assert.ThrowsAny<IOException>(() => TaskConverter.Convert(NullLogger.Instance, task, false, PdfFormat.Default, PdfVersion.v_1_7, 0));
        TaskConverter.Convert(NullLogger.Instance, task, true, PdfFormat.Default, PdfVersion.v_1_7, 0);
        // The temporary PDF made during the run is removed afterwards.
        Assert.False(File.Exists(In("tmpletter.pdf")));
    }

    [Fact]
    public void TaskWithoutPassportOrStampsLeavesTheWossMarkerAndNoPdfForAnotherExtension()
    {
        var template = WordInputs.Docx(In("plain.docx"), false, WordInputs.P(WordInputs.R("Простое письмо")));

        // No passport is given, so a .woss file appears beside the PDF, and the PDF/A setting
        // gives conformance A.
        TaskConverter.Convert(NullLogger.Instance, Task(template, null, null, In("plain.pdf")), true, PdfFormat.PdfA, PdfVersion.v_1_7, 0);

        Assert.True(File.Exists(In("plain.woss")));
        using (var pig = PigDocument.Open(In("plain.pdf")))
            Assert.Contains("Простое", pig.GetPage(1).Text);
        Assert.Contains("<pdfaid:conformance>A</pdfaid:conformance>", PdfInputs.Xmp(In("plain.pdf")));

        // An output named .txt gets only the DOCX; no file is written under the .txt name.
        TaskConverter.Convert(NullLogger.Instance, Task(template, null, In("plain2.docx"), In("plain2.txt")), true, PdfFormat.Default, PdfVersion.v_1_7, 0);
        Assert.True(File.Exists(In("plain2.docx")));
        Assert.False(File.Exists(In("plain2.txt")));
    }
}
