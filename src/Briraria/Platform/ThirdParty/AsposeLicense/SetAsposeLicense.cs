/*
 * Each method licenses one Aspose product library by creating that product's License object and
 * passing it the same license file name. Converters call the matching method before using that
 * library, as ExcelService does with CellsLicense before opening a Workbook.
 */
namespace Briraria.Platform.ThirdParty.AsposeLicense;

public static class SetAsposeLicense {
    public static void PdfLicense() {
        var license = new Aspose.Pdf.License();
        // The License instance is not kept after the call, and nothing is caught here, so any
        // exception from SetLicense goes to whichever converter called this method.
        license.SetLicense("Aspose.Total.NET.lic");
    }

    public static void BarCodeLicense() {
        var license = new Aspose.BarCode.License();
        license.SetLicense("Aspose.Total.NET.lic");
    }

    public static void WordsLicense() {
        var license = new Aspose.Words.License();
        license.SetLicense("Aspose.Total.NET.lic");
    }

    public static void CellsLicense() {
        var license = new Aspose.Cells.License();
        license.SetLicense("Aspose.Total.NET.lic");
    }

    public static void SlidesLicense() {
        var license = new Aspose.Slides.License();
        license.SetLicense("Aspose.Total.NET.lic");
    }

    public static void ImagingLicense() {
        var license = new Aspose.Imaging.License();
        license.SetLicense("Aspose.Total.NET.lic");
    }

    public static void HtmlLicense() {
        var license = new Aspose.Html.License();
        license.SetLicense("Aspose.Total.NET.lic");
    }
}
