using Aspose.Imaging;
using Aspose.Imaging.FileFormats.Pdf;
using Aspose.Imaging.ImageOptions;
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Services;

/// <summary>
/// Converts images to PDF through the imaging library, then rewrites the result to the requested
/// PDF format and version.
/// </summary>
public class ImageService : Interfaces.IImageService {

    /// <summary>Конвертировать изображение jpg в PDF</summary>
    /// <param name="input">Входящий файл jpg-изображения</param>
    /// <param name="output">Исходящий файл pdf-файла конвертации</param>
    /// <param name="pdfFormat">Формат сохранения Pdf-файла</param>
    /// <param name="pdfVersion">Версия формата сохранения Pdf-файла</param>
    public void JpgToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) {
        // Проверка расширения входящего файла
        ExtensionsHelper.CheckTheFileExtensions(input, output, ".jpg", ".pdf");
        // The path and stream forms share the same conversion, differing only in where the result
        // goes.
        ImageToPdf(input, output, pdfFormat, pdfVersion);
    }

    /// <summary>Конвертировать изображение png в PDF</summary>
    /// <param name="input">Входящий файл png-изображения</param>
    /// <param name="output">Исходящий файл pdf-файла конвертации</param>
    /// <param name="pdfFormat">Формат сохранения Pdf-файла</param>
    /// <param name="pdfVersion">Версия формата сохранения Pdf-файла</param>
    public void PngToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) {
        // Проверка расширения входящего файла
        ExtensionsHelper.CheckTheFileExtensions(input, output, ".png", ".pdf");
        ImageToPdf(input, output, pdfFormat, pdfVersion);
    }

    /// <summary>
    /// No extension check here; any image format the library can load is accepted, whatever the
    /// method name.
    /// </summary>
    public Stream JpgToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) {
        return ImageToPdf(input, pdfFormat, pdfVersion);
    }

    public Stream PngToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) {
        return ImageToPdf(input, pdfFormat, pdfVersion);
    }

    private Stream ImageToPdf(Stream input, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) {
        // The licence is applied on every call, before the image is loaded.
        ThirdParty.AsposeLicense.SetAsposeLicense.ImagingLicense();

        var ms = new MemoryStream();
        using (var image = Image.Load(input)) {
            PdfOptions pdfOptions = new PdfOptions();
            //Set some optional properties
            pdfOptions.PdfDocumentInfo = new PdfDocumentInfo();

            //Save the image to the stream in PDF format
            image.Save(ms, pdfOptions);
            // The stream is converted in place after saving. Its position after this call is
            // whatever the conversion leaves, so callers may need to rewind it.
            ms.ConvertCollageToOtherPdfVersion(pdfFormat, pdfVersion);
        }
        return ms;
    }

    private void ImageToPdf(string input, string output, PdfFormat pdfFormat = PdfFormat.Default, PdfVersion pdfVersion = PdfVersion.v_1_7) {
        ThirdParty.AsposeLicense.SetAsposeLicense.ImagingLicense();
        using (var image = Image.Load(input)) {
            PdfOptions pdfOptions = new PdfOptions();
            //Set some optional properties
            pdfOptions.PdfDocumentInfo = new PdfDocumentInfo();

            //Save the file to disk in PDF format
            image.Save(output, pdfOptions);
            // The file just written is converted in place to the requested format and version.
            output.ConvertCollageToOtherPdfVersion(pdfFormat, pdfVersion);
        }
    }
}
