/*
 * Converts legacy Excel 97–2003 workbooks to XLSX with Aspose.Cells, either from a file path to a
 * file path or from a stream to a new in-memory stream. Both paths apply the Cells license before
 * loading.
 */
using Aspose.Cells;
using Briraria.Platform.Converter.Helpers;

namespace Briraria.Platform.Converter.Services;

public class ExcelService : Interfaces.IExcelService {
    public void XlsToXlsx(string input, string output) {
        // Validates the expected extensions before anything is loaded.
        ExtensionsHelper.CheckTheFileExtensions(input, output, ".xls", ".xlsx");

        ThirdParty.AsposeLicense.SetAsposeLicense.CellsLicense();
        var options = new LoadOptions(LoadFormat.Excel97To2003);
        // MemoryPreference asks Cells to favour lower memory use over speed.
        options.MemorySetting = MemorySetting.MemoryPreference;
        // Formulas are parsed while loading.
        options.ParsingFormulaOnOpen = true;
        using var workbook = new Workbook(input, options);
        // No SaveFormat is given here, so the format follows the output name.
        workbook.Save(output);
    }

    public Stream XlsToXlsx(Stream input) {
        ThirdParty.AsposeLicense.SetAsposeLicense.CellsLicense();
        var options = new LoadOptions(LoadFormat.Excel97To2003);
        options.MemorySetting = MemorySetting.MemoryPreference;
        options.ParsingFormulaOnOpen = true;
        // This stream is returned, not disposed, so the caller owns it.
        var ms = new MemoryStream();
        using var workbook = new Workbook(input, options);
        workbook.Save(ms, SaveFormat.Xlsx);
        // Rewinds so the caller reads from the start rather than from the end left by Save.
        ms.Position = 0;
        return ms;
    }
}
