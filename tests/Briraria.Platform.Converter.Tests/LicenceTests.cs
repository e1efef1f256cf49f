/*
 * Shows that, with no licence file present, each converter entry point called here stops at the
 * Aspose licence step, seen as a FileNotFoundException for Aspose.Total.NET.lic. ConverterService
 * is driven through its file-name methods, first with names that fail the extension check and then
 * with names that pass it, and through its stream methods. AsposeConvertersService, the text
 * converter adapter and AsposeTextConverter are checked to fail the same way and to leave no
 * output behind.
 */
using Briraria.Platform.Converter.Adapters;
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Services;
using Briraria.Platform.Converter.Types;
using FileFormatException = Briraria.Platform.Converter.CustomExceptions.FileFormatException;

namespace Briraria.Platform.Converter.Tests;

/// <summary>
/// The facades and stream overloads check the extensions first, then call the licence, which no key passes here.
/// </summary>
public class LicenceTests
{
    /// <summary>
    /// Passes only when the call throws exactly FileNotFoundException with the licence file name as
    /// FileName, so any other failure, such as a format error, fails the test.
    /// </summary>
    private static void Refused(Action call) =>
        Assert.Equal("Aspose.Total.NET.lic", Assert.Throws<FileNotFoundException>(call).FileName);

    [Fact]
    public void ConverterServiceChecksExtensionsThenMeetsTheLicence()
    {
        var service = new ConverterService(new ExcelService(), new ImageService(), new MarkupService(), new PdfService(), new WordService());
        var input = new MemoryStream(new byte[] { 1 });

        // Each of these names breaks its method's extension rule, for example .htm for HtmlToXlsx,
        // .xlsx as the output of HtmlToOds or .tif as the output of PdfToTiff, so
        // FileFormatException comes before any licence step.
        Assert.Throws<FileFormatException>(() => service.DocxToPdf("a.doc", "b.pdf"));
        Assert.Throws<FileFormatException>(() => service.DocxToOdf("a.docx", "b.odt"));
        Assert.Throws<FileFormatException>(() => service.HtmlToXlsx("a.htm", "b.xlsx"));
        Assert.Throws<FileFormatException>(() => service.HtmlToOds("a.html", "b.xlsx"));
        Assert.Throws<FileFormatException>(() => service.JpgToPdf("a.jpeg", "b.pdf"));
        Assert.Throws<FileFormatException>(() => service.PngToPdf("a.jpg", "b.pdf"));
        Assert.Throws<FileFormatException>(() => service.PdfToTiff("a.pdf", "b.tif"));
        Assert.Throws<FileFormatException>(() => service.XlsToXlsx("a.xlsx", "b.xlsx"));

        // The same methods with names they accept, such as .odf for DocxToOdf, .tiff for PdfToTiff
        // and a.txt for DocxToRtf, get past the extension check and are refused at the licence.
        Refused(() => service.DocxToPdf("a.docx", "b.pdf"));
        Refused(() => service.DocxToOdf("a.docx", "b.odf"));
        Refused(() => service.DocxToRtf("a.txt", "b.rtf"));
        Refused(() => service.HtmlToXlsx("a.html", "b.xlsx"));
        Refused(() => service.HtmlToOds("a.html", "b.ods"));
        Refused(() => service.JpgToPdf("a.jpg", "b.pdf"));
        Refused(() => service.PngToPdf("a.png", "b.pdf"));
        Refused(() => service.PdfToTiff("a.pdf", "b.tiff"));
        Refused(() => service.XlsToXlsx("a.xls", "b.xlsx"));

        // Stream overloads have no names to check and go straight to the licence.
        Refused(() => service.DocxToPdf(input));
        Refused(() => service.DocxToOdf(input));
        Refused(() => service.DocxToRtf(input));
        Refused(() => service.HtmlToXlsx(input));
        Refused(() => service.HtmlToOds(input));
        Refused(() => service.HtmlToPdf(input));
        Refused(() => service.JpgToPdf(input));
        Refused(() => service.PngToPdf(input));
        Refused(() => service.PdfToTiff(input));
        Refused(() => service.XlsToXlsx(input));
    }

    [Fact]
    public void AsposeConvertersServiceAndTextConverterMeetTheLicence()
    {
        var service = new AsposeConvertersService(new AsposeExcelConverterAdapter(), new AsposeHtmlConverterAdapter(),
            new AsposeImageConverterAdapter(), new AsposePowerPointConverterAdapter(), new AsposeWordConverterAdapter(),
            new TaskConverterAdapter());
        var text = new AsposeTextConverterAdapter();
        var input = new MemoryStream(new byte[] { 1 });
        var output = new MemoryStream();
        // A real .txt file under a GUID name in the temp folder is the path input for every file
        // overload and is deleted in finally even when an assertion fails.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        File.WriteAllText(file, "текст");
        try
        {
            Refused(() => service.ExcelConvert(file, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.ExcelConvert(input, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.HtmlConvert(file, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.ImageConvert(file, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.ImageConvert(input, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.PowerPointConvert(file, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.PowerPointConvert(input, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.WordConvert(file, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.WordConvert(input, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            // DocxRun is tried with both a TaskPassport and a plain stream as its second argument.
            Refused(() => service.DocxRun(input, new TaskPassport(), output));
            Refused(() => service.DocxRun(input, new MemoryStream(), output));
            Refused(() => service.PdfRun(input, new TaskPassport(), output, new List<string>(), new List<string>(), PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => service.TaskConvert(new TaskContainer { Input = new InputFiles { InputFile = file }, Output = new OutputFiles { OutputPdfFile = "b.pdf" } },
                output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => text.TextConvert(file, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Refused(() => text.TextConvert(input, output, PdfFormat.Default, PdfVersion.v_1_7, 0));
            // None of the refused calls may have written anything to the shared output stream.
            Assert.Equal(0, output.Length);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void TextConverterRefusalLeavesNoOutputBehind()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var input = Path.Combine(dir, "a.txt");
            File.WriteAllText(input, "текст");
            // Assert.Throws needs the exact type, so AsposeTextConverter must wrap the licence
            // FileNotFoundException in a plain Exception rather than let it through.
            var error = Assert.Throws<Exception>(() => AsposeTextConverter.Convert(Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance,
                input, Path.Combine(dir, "a.pdf"), true, PdfFormat.Default, PdfVersion.v_1_7, 0));
            Assert.IsType<FileNotFoundException>(error.InnerException);
            // Only the input may remain in the folder, with no a.pdf and no other file left by the
            // refused conversion.
            Assert.Equal(new[] { input }, Directory.GetFiles(dir));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
