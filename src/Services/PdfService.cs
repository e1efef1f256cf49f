/*
 * Renders PDF documents to TIFF images with Aspose.Pdf's TiffDevice. It works either file to file
 * after an extension check, or from a stream into a new MemoryStream.
 */
using Aspose.Pdf.Devices;
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Interfaces;
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Platform.Converter.Services
{
    public class PdfService : IPdfService
    {

        public void PdfToTiff(string input, string output)
        {
            ExtensionsHelper.CheckTheFileExtensions(input, output, ".pdf", ".tiff");
            SetAsposeLicense.PdfLicense();
            using var pdfDocument = new Aspose.Pdf.Document(input);
            DocumentDevice imageDevice = new TiffDevice();
            imageDevice.Process(pdfDocument, output);
        }

        /// <summary>
        /// The input is not rewound here. The result is positioned at 0 and is owned by the caller.
        /// </summary>
        public Stream PdfToTiff(Stream input)
        {
            SetAsposeLicense.PdfLicense();
            using var pdfDocument = new Aspose.Pdf.Document(input);
            DocumentDevice imageDevice = new TiffDevice();
            var resultStream = new MemoryStream();
            imageDevice.Process(pdfDocument, resultStream);
            resultStream.Position = 0;
            return resultStream;
        }
    }
}
