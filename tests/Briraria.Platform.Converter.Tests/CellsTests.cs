/*
 * Tests the spreadsheet-to-PDF path by building each workbook with NPOI, saving it through Write
 * into a temporary folder of its own, and running AsposeExcelConverter.Convert on the saved file.
 * The result is then read back with PdfPig, or checked to be absent. xUnit makes a new instance
 * for each test, so each test gets a fresh folder, and Dispose deletes it with everything in it.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging.Abstractions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using PdfPigDocument = UglyToad.PdfPig.PdfDocument;

namespace Briraria.Platform.Converter.Tests;

public class CellsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("cells-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Write(IWorkbook book, string name)
    {
        var path = Path.Combine(_dir, name);
        using var stream = File.Create(path);
        book.Write(stream);
        return path;
    }

    [Fact]
    public void XlsxAndXlsBecomePdfsOfTheirCellsOnePageWide()
    {
        // Both workbook formats run through the same checks, xlsx asking for plain PDF and xls for
        // PDF/A, so the last assertion sees one case of each.
        foreach (var (book, name, format) in new (IWorkbook, string, PdfFormat)[]
                 { (new XSSFWorkbook(), "book.xlsx", PdfFormat.Default), (new HSSFWorkbook(), "book.xls", PdfFormat.PdfA) })
        {
            var sheet = book.CreateSheet("Лист");
            var first = sheet.CreateRow(0);
            first.CreateCell(0).SetCellValue("Яблоки");
            first.CreateCell(1).SetCellValue(12.5);
            // B1*2 with B1 = 12.5 gives 25, so finding the word 25 in the PDF shows the formula's
            // result was printed rather than the formula.
            first.CreateCell(2).SetCellFormula("B1*2");
            var wide = sheet.CreateRow(1);
            for (var c = 0; c < 25; c++)
                wide.CreateCell(c).SetCellValue("K" + c);
            // NPOI column widths are in 1/256 of a character, so this makes column A 30 characters
            // wide.
            sheet.SetColumnWidth(0, 30 * 256);
            var output = Path.Combine(_dir, name + ".pdf");

            AsposeExcelConverter.Convert(NullLogger.Instance, Write(book, name), output, false, format, PdfVersion.v_1_7, 0);

            using var pdf = PdfPigDocument.Open(output);
            Assert.Equal(1, pdf.NumberOfPages);
            var words = pdf.GetPage(1).GetWords().Select(w => w.Text).ToList();
            Assert.Contains("Яблоки", words);
            Assert.Contains("25", words);
            Assert.Contains("K24", words);
            // A PDF without XMP gives an empty string and so counts as not PDF/A; a PDF/A result
            // must declare conformance B in its XMP.
            var xmp = pdf.TryGetXmpMetadata(out var metadata) ? metadata.GetXDocument().ToString() : "";
            Assert.Equal(format == PdfFormat.PdfA, xmp.Contains("<pdfaid:conformance>B</pdfaid:conformance>"));
        }
    }

    [Fact]
    public void WorkbookEstimatedOverTwentyThousandPagesIsRefusedWithoutOutput()
    {
        // 150 rows each a page tall, 150 columns each a page wide: 22500 pages.
        var book = new XSSFWorkbook();
        var sheet = book.CreateSheet();
        for (var i = 0; i < 150; i++)
        {
            sheet.SetColumnWidth(i, 255 * 256);
            sheet.CreateRow(i).HeightInPoints = 409;
        }
        sheet.GetRow(0).CreateCell(0).SetCellValue("first");
        sheet.GetRow(149).CreateCell(149).SetCellValue("last");
        var output = Path.Combine(_dir, "big.pdf");

        Assert.Throws<OverloadException>(() =>
            AsposeExcelConverter.Convert(NullLogger.Instance, Write(book, "big.xlsx"), output, true,
                PdfFormat.Default, PdfVersion.v_1_7, 0));

        Assert.False(File.Exists(output));
        Assert.False(File.Exists(output + ".tmp"));
    }
}
