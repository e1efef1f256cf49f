/*
 * Renders spreadsheet workbooks to PDF with Aspose.Cells through three overloads: file to file,
 * file to stream, and stream to stream. Each one loads the workbook, sets every sheet to zoom 100
 * and one page wide, builds PdfSaveOptions from the optimize value and the format, and saves. Only
 * the file-to-file overload logs, enforces a 20000-page limit, saves through a temp file and wraps
 * errors. The stream overloads load the Cells license instead and buffer the PDF in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Briraria.Platform.Converter.Types;


using Logger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.Extensions.Logging;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Aspose.Cells.Rendering;
using Aspose.Cells;

namespace Briraria.Platform.Converter.Converters.FileToPdf
{
	public class AsposeExcelConverter
	{
		public static void Convert(Logger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
            
            logger.LogDebug("AsposeExcelConverter. start convertation: {inputFile}", input);
            // The PDF is saved as output + ".tmp" (report.pdf becomes report.pdf.tmp) and is
            // renamed to output only after the save completes.
            var outputTmp = output + ".tmp";

            try
            {
                using (Aspose.Cells.Workbook wb = new Workbook(input))
                {
                    logger.LogDebug("AsposeExcelConverter. open: {inputFile}", input);

                    //-- Проверка количества страниц в документе ----------
                    ImageOrPrintOptions opts = new ImageOrPrintOptions();
                    WorkbookPrintingPreview printer = new WorkbookPrintingPreview(wb, opts);

                    // The page count is taken with default print options before the page-setup
                    // loop, so the limit applies to the workbook's own layout. The
                    // OverloadException thrown here is caught below and rethrown as a new
                    // OverloadException that carries the input path.
                    if (printer.EvaluatedPageCount > 20000)
                        throw new OverloadException($"Не удалось сконверовать файл из-за большого количества страниц: {printer.EvaluatedPageCount}");

                    // Страницы в ширину и длину на все листы на одну страницу
                    foreach (Worksheet sheet in wb.Worksheets)
                    {
                        sheet.PageSetup.Zoom = 100;
                        sheet.PageSetup.FitToPagesTall = 0;
                        sheet.PageSetup.FitToPagesWide = 1;
                    }

                    logger.LogDebug("AsposeExcelConverter. save: {inputFile}", input);
                    var pdfSaveOptions = new PdfSaveOptions();
                    if (pdfExportOptimize > 0)
                    {
                        // SetImageResample takes 150 as the target resolution and the value as
                        // JPEG quality, so 60 gives quality 60. A value of 0 or less never reaches
                        // here and leaves images at the library default.
                        pdfSaveOptions.SetImageResample(150, pdfExportOptimize <= 0 ? 20 : pdfExportOptimize);
                    }

                    if (pdfFormat == PdfFormat.PdfA)
                    {
                        pdfSaveOptions.Compliance = PdfCompliance.PdfA1b;
                    }

                    wb.Save(outputTmp, pdfSaveOptions);

                    // Without overwrite, an existing output makes File.Move throw. The catch then
                    // removes the temp file and wraps the error.
                    if (overwrite && File.Exists(output))
                        File.Delete(output);

                    File.Move(outputTmp, output);

                    logger.LogDebug("AsposeExcelConverter. end convertation: {inputFile} -> {outputFile} ", input, output);
                }
            }
            catch (Exception ex)
            {
                // File.Delete does nothing when the file is absent, as when the page limit fails
                // before any save.
                File.Delete(outputTmp);

                // OverloadException keeps its type through the wrap, and anything else becomes a
                // plain Exception. In both cases the original appears only as text in the message,
                // not as InnerException.
                if (ex is OverloadException)
                    throw new OverloadException($"Ошибка конвертации AsposeExcelConverter: {input}; {ex}");

                throw new Exception($"Ошибка конвертации AsposeExcelConverter: {input}; {ex}");
            }
        }

        public static void Convert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        {
            SetAsposeLicense.CellsLicense();

            using (var tmpStream = new MemoryStream())
            {

                tmpStream.Position = 0;
                using (Aspose.Cells.Workbook wb = new Workbook(input))
                {
                    foreach (Worksheet sheet in wb.Worksheets)
                    {
                        sheet.PageSetup.Zoom = 100;
                        sheet.PageSetup.FitToPagesTall = 0;
                        sheet.PageSetup.FitToPagesWide = 1;
                    }

                    var pdfSaveOptions = new PdfSaveOptions();
                    if (pdfExportOptimize > 0)
                    {
                        pdfSaveOptions.SetImageResample(150, pdfExportOptimize);
                    }

                    if (pdfFormat == PdfFormat.PdfA)
                    {
                        pdfSaveOptions.Compliance = PdfCompliance.PdfA1b;
                    }

                    tmpStream.SetLength(0);
                    wb.Save(tmpStream, pdfSaveOptions);
                    tmpStream.Position = 0;

                    // A null outputStream is accepted: the PDF is still rendered and then dropped.
                    if (outputStream != null)
                        tmpStream.CopyTo(outputStream);
                }
            }
        }

        public static void Convert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        {
            SetAsposeLicense.CellsLicense();

            using (var tmpStream = new MemoryStream())
            {
                // inputStream is read from its current position to the end, and the workbook then
                // loads from this in-memory copy.
                inputStream.CopyTo(tmpStream);

                tmpStream.Position = 0;
                using (Aspose.Cells.Workbook wb = new Workbook(tmpStream))
                {
                    foreach (Worksheet sheet in wb.Worksheets)
                    {
                        sheet.PageSetup.Zoom = 100;
                        sheet.PageSetup.FitToPagesTall = 0;
                        sheet.PageSetup.FitToPagesWide = 1;
                    }

                    var pdfSaveOptions = new PdfSaveOptions();
                    if (pdfExportOptimize > 0)
                    {
                        pdfSaveOptions.SetImageResample(150, pdfExportOptimize);
                    }

                    if (pdfFormat == PdfFormat.PdfA)
                    {
                        pdfSaveOptions.Compliance = PdfCompliance.PdfA1b;
                    }

                    // The buffer that held the input is truncated and reused for the PDF once the
                    // workbook has been built from it. Position is reset so that CopyTo sends the
                    // whole PDF.
                    tmpStream.SetLength(0);
                    wb.Save(tmpStream, pdfSaveOptions);
                    tmpStream.Position = 0;

                    tmpStream.CopyTo(outputStream);
                }
            }
        }
    }
}
