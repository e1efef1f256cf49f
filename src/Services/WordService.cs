/*
 * Converts DOCX documents with Aspose.Words to ODT, RTF and PDF, from paths or from streams. PDF
 * output is then passed through PdfHelper, which can turn it into PDF/A and changes its version
 * when it differs from the requested one. The defaults are the Default format and PDF 1.7.
 */
using Aspose.Words;
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Interfaces;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Platform.Converter.Services
{
    public class WordService : IWordService
    {
        public void DocxToOdf(string input, string output)
        {
            // The output path must end in ".odf", while the content is written in the ODT save
            // format.
            ExtensionsHelper.CheckTheFileExtensions(input, output, ".docx", ".odf");
            DocxTo(input, output, SaveFormat.Odt);
        }

        public void DocxToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7)
        {
            ExtensionsHelper.CheckTheFileExtensions(input, output, ".docx", ".pdf");
            DocxToPdf(input, output, SaveFormat.Pdf, pdfFormat, pdfVersion);
        }

        /// <summary>
        /// The paths go straight to the conversion without an extension check.
        /// </summary>
        public void DocxToRtf(string input, string output)
        {
            DocxTo(input, output, SaveFormat.Rtf);
        }

        public Stream DocxToOdf(Stream input)
        {
            return DocxTo(input, SaveFormat.Odt);
        }

        public Stream DocxToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7)
        {
            return DocxToPdf(input, SaveFormat.Pdf, pdfFormat, pdfVersion);
        }

        public Stream DocxToRtf(Stream input)
        {
            return DocxTo(input, SaveFormat.Rtf);
        }



        /// <summary>
        /// Sets the Words license first. The result is rewound so the caller can read it from the
        /// start.
        /// </summary>
        private Stream DocxTo(Stream input, SaveFormat format)
        {
            SetAsposeLicense.WordsLicense();
            var resultStream = new MemoryStream();
            var doc = new Document(input);
            doc.Save(resultStream, format);
            resultStream.Position = 0;

            return resultStream;
        }

        /// <summary>
        /// The first save leaves resultStream at its end. The PdfHelper stream overload rewinds it,
        /// reloads it with Aspose.Pdf and replaces its contents, so the returned stream is already
        /// at position 0. Even when no conversion is needed, the bytes are re-saved by Aspose.Pdf.
        /// </summary>
        private Stream DocxToPdf(Stream input, SaveFormat format, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7)
        {
            SetAsposeLicense.WordsLicense();
            var resultStream = new MemoryStream();
            var doc = new Document(input);
            doc.Save(resultStream, format);
            PdfHelper.ConvertCollageToOtherPdfVersion(resultStream, pdfFormat, pdfVersion);

            return resultStream;
        }

        private void DocxTo(string input, string output, SaveFormat format)
        {
            SetAsposeLicense.WordsLicense();
            var doc = new Document(input);
            doc.Save(output, format);
        }

        /// <summary>
        /// The PDF is first written to output, then reopened from that path and overwritten in
        /// place with the converted version.
        /// </summary>
        private void DocxToPdf(string input, string output, SaveFormat format,
            PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7)
        {
            SetAsposeLicense.WordsLicense();
            var doc = new Document(input);
            doc.Save(output, format);
            PdfHelper.ConvertCollageToOtherPdfVersion(output, pdfFormat, pdfVersion);
        }
    }
}
