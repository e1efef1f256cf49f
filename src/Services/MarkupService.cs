/*
 * Converts HTML into spreadsheet files (ODS, XLSX) with Aspose.Cells, and into PDF with
 * Aspose.Pdf, from paths or from streams. The path overloads check the extensions first. The
 * stream overloads return a new MemoryStream rewound to position 0, which the caller owns. Every
 * conversion sets the matching library license before loading.
 */
using Aspose.Cells;
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Interfaces;
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Platform.Converter.Services
{
    public class MarkupService : IMarkupService
    {
        public void HtmlToOds(string input, string output)
        {
            ExtensionsHelper.CheckTheFileExtensions(input, output, ".html", ".ods");
            HtmlTo(input, output, SaveFormat.Ods);
        }

        public void HtmlToXlsx(string input, string output)
        {
            ExtensionsHelper.CheckTheFileExtensions(input, output, ".html", ".xlsx");
            HtmlTo(input, output, SaveFormat.Xlsx);
        }

        /// <summary>
        /// The stream overloads do no extension check.
        /// </summary>
        public Stream HtmlToXlsx(Stream input)
        {
            return HtmlTo(input, SaveFormat.Xlsx);
        }
        public Stream HtmlToOds(Stream input)
        {
            return HtmlTo(input, SaveFormat.Ods);
        }
        public Stream HtmlToPdf(Stream input)
        {
            // This is the only method here that rewinds the input, and it does so only when the
            // input can seek. The Pdf document is disposed on return, while the saved bytes stay
            // in resultStream.
            SetAsposeLicense.PdfLicense();
            if (input.CanSeek && input.Position != 0)
                input.Position = 0;
            var htmlLoadOptions = new Aspose.Pdf.HtmlLoadOptions();
            using var document = new Aspose.Pdf.Document(input, htmlLoadOptions);

            var resultStream = new MemoryStream();
            document.Save(resultStream);
            resultStream.Position = 0;
            return resultStream;
        }


        /// <summary>
        /// Each worksheet's columns are auto-fitted to their content before saving, so column
        /// widths in the output depend on the HTML's text.
        /// </summary>
        private Stream HtmlTo(Stream input, SaveFormat format)
        {
            SetAsposeLicense.CellsLicense();
            var htmlLoadOptions = new HtmlLoadOptions();
            var resultStream = new MemoryStream();
            using (var workbook = new Workbook(input, htmlLoadOptions))
            {
                foreach (var worksheet in workbook.Worksheets)
                {
                    worksheet.AutoFitColumns();
                }
                workbook.Save(resultStream, format);
            }

            resultStream.Position = 0;
            return resultStream;
        }

        /// <summary>
        /// Same steps as the stream version, but the workbook is saved directly to the output path.
        /// </summary>
        private void HtmlTo(string input, string output, SaveFormat format)
        {
            SetAsposeLicense.CellsLicense();
            var htmlLoadOptions = new HtmlLoadOptions();
            using (var workbook = new Workbook(input, htmlLoadOptions))
            {
                foreach (var worksheet in workbook.Worksheets)
                {
                    worksheet.AutoFitColumns();
                }
                workbook.Save(output, format);
            }
            
        }
    }
}
