/*
 * Converts a generated two-slide PPTX and a small HTML page to PDF and checks the result with
 * PdfPig. The PPTX is built with the OpenXML SDK and disposed, which writes the package, before
 * AsposePowerPointConverter reads it. Each test writes into its own temporary folder, which
 * Dispose deletes.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Extensions.Logging.Abstractions;
using UglyToad.PdfPig;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using PdfFormat = Briraria.Platform.Converter.Types.PdfFormat;
using PdfVersion = Briraria.Platform.Converter.Types.PdfVersion;

namespace Briraria.Platform.Converter.Tests;

public sealed class SlidesHtmlTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("SlidesHtmlTests-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void PowerPointConverterGivesOneLandscapePagePerSlideWithItsText()
    {
        var pptx = Path.Combine(_dir, "deck.pptx");
        using (var package = PresentationDocument.Create(pptx, DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
        {
            var part = package.AddPresentationPart();
            var ids = new P.SlideIdList();
            // Slide sizes are in EMU, 12700 per point, so 9144000 by 6858000 becomes the 720 by
            // 540 pt landscape pages asserted below.
            part.Presentation = new P.Presentation(ids, new P.SlideSize { Cx = 9144000, Cy = 6858000 });
            foreach (var (text, id) in new[] { ("Первый слайд", 256U), ("Second slide", 257U) })
            {
                var slide = part.AddNewPart<SlidePart>();
                slide.Slide = new P.Slide(new P.CommonSlideData(new P.ShapeTree(new P.Shape(
                    new P.TextBody(new A.BodyProperties(), new A.Paragraph(new A.Run(new A.Text(text))))))));
                // PresentationML slide ids start at 256. Each id is linked to its slide part
                // through the relationship id, and the list order fixes the page order.
                ids.Append(new P.SlideId { Id = id, RelationshipId = part.GetIdOfPart(slide) });
            }
        }
        var output = Path.Combine(_dir, "deck.pdf");

        AsposePowerPointConverter.Convert(NullLogger.Instance, pptx, output, false, PdfFormat.Default, PdfVersion.v_1_7, 0);

        using var pdf = PdfDocument.Open(output);
        var pages = pdf.GetPages().ToList();
        Assert.Equal(2, pages.Count);
        Assert.All(pages, p => Assert.Equal((720, 540), ((int)p.Width, (int)p.Height)));
        Assert.Contains("Первый слайд", pages[0].Text);
        Assert.Contains("Second slide", pages[1].Text);
    }

    [Fact]
    public void HtmlConverterWritesTheVisibleTextOfTheFile()
    {
        var html = Path.Combine(_dir, "page.html");
        // The script body must not reach the PDF, the &amp; entity must decode to "&", and the
        // inline bold must stay on the same line of text.
        File.WriteAllText(html, "<html><head><title>T</title><script>var hidden = 1;</script></head>"
                                + "<body><h1>Отчёт</h1><p>First &amp; <b>bold</b> line</p><ul><li>Item</li></ul></body></html>");
        var output = Path.Combine(_dir, "page.pdf");

        AsposeHtmlConverter.Convert(NullLogger.Instance, html, output, false, PdfFormat.Default, PdfVersion.v_1_7, 0);

        using var pdf = PdfDocument.Open(output);
        var text = string.Concat(pdf.GetPages().Select(p => p.Text));
        Assert.Contains("Отчёт", text);
        Assert.Contains("First & bold line", text);
        Assert.Contains("Item", text);
        Assert.DoesNotContain("hidden", text);
    }
}
