// Stand-in for the commercial Aspose.Cells library: worksheets and their page setup over NPOI's sheets.
using System.Collections;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells;

public class WorksheetCollection : IEnumerable<Worksheet>
{
    private readonly List<Worksheet> _sheets;

    internal WorksheetCollection(IWorkbook book) =>
        _sheets = Enumerable.Range(0, book.NumberOfSheets).Select(i => new Worksheet(book.GetSheetAt(i))).ToList();

    public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Worksheet
{
    private readonly ISheet _sheet;

    internal Worksheet(ISheet sheet)
    {
        _sheet = sheet;
        PageSetup = new PageSetup(sheet);
    }

    public PageSetup PageSetup { get; }

    /// <summary>Widens each column to its longest line of cell text (cells merged across columns left out).</summary>
    public void AutoFitColumns()
    {
        var formatter = new DataFormatter();
        var evaluator = _sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator();
        var merged = Enumerable.Range(0, _sheet.NumMergedRegions).Select(_sheet.GetMergedRegion)
            .Where(region => region.FirstColumn != region.LastColumn).ToList();
        var widths = new Dictionary<int, double>();
        foreach (IRow row in _sheet)
        {
            foreach (var cell in row)
            {
                if (merged.Any(region => region.IsInRange(cell.RowIndex, cell.ColumnIndex)))
                    continue;
                var longest = CellText.Text(cell, formatter, evaluator).Split('\n').Max(line => line.Length);
                var size = cell.CellStyle.GetFont(_sheet.Workbook).FontHeightInPoints;
                // Characters of the 11-point default font, two more for the cell's padding.
                var width = longest == 0 ? 0 : longest * size / 11 + 2;
                widths[cell.ColumnIndex] = Math.Max(width, widths.GetValueOrDefault(cell.ColumnIndex));
            }
        }
        foreach (var (column, width) in widths)
        {
            var units = (int)Math.Min(255 * 256, Math.Ceiling(width * 256));
            if (units > _sheet.GetColumnWidth(column))
                _sheet.SetColumnWidth(column, units);
        }
    }
}

/// <summary>The sheet's print setup: a zoom, or fitting to a number of pages wide and tall (0: as many as needed).</summary>
public class PageSetup
{
    private readonly ISheet _sheet;

    internal PageSetup(ISheet sheet) => _sheet = sheet;

    public int Zoom
    {
        set
        {
            _sheet.PrintSetup.Scale = (short)value;
            _sheet.FitToPage = false;
        }
    }

    public int FitToPagesTall
    {
        set
        {
            _sheet.PrintSetup.FitHeight = (short)value;
            _sheet.FitToPage = true;
        }
    }

    public int FitToPagesWide
    {
        set
        {
            _sheet.PrintSetup.FitWidth = (short)value;
            _sheet.FitToPage = true;
        }
    }
}

/// <summary>A cell's value as shown: formulas evaluated (their cached result when NPOI cannot evaluate them).</summary>
internal static class CellText
{
    public static IEnumerable<ICell> Cells(IWorkbook book) =>
        Enumerable.Range(0, book.NumberOfSheets).SelectMany(i => book.GetSheetAt(i).Cast<IRow>()).SelectMany(row => row);

    /// <summary>The cell's type, or for a formula the type of its result (evaluated first).</summary>
    public static CellType ResultType(ICell cell, IFormulaEvaluator evaluator)
    {
        if (cell.CellType != CellType.Formula)
            return cell.CellType;
        try
        {
            evaluator.EvaluateFormulaCell(cell);
        }
        catch (Exception)
        {
            // Functions NPOI does not know, links to other workbooks: the result saved with the file stays.
        }
        return cell.CachedFormulaResultType;
    }

    public static string Text(ICell cell, DataFormatter formatter, IFormulaEvaluator evaluator) =>
        ResultType(cell, evaluator) switch
        {
            CellType.Numeric =>
                formatter.FormatRawCellContents(cell.NumericCellValue, cell.CellStyle.DataFormat, cell.CellStyle.GetDataFormatString()),
            CellType.String => cell.StringCellValue ?? "",
            CellType.Boolean => cell.BooleanCellValue ? "TRUE" : "FALSE",
            CellType.Error => FormulaError.ForInt(cell.ErrorCellValue).String,
            _ => ""
        };

    /// <summary>The sheet's merged regions by their top-left cell.</summary>
    public static Dictionary<(int Row, int Column), CellRangeAddress> Merges(ISheet sheet) =>
        Enumerable.Range(0, sheet.NumMergedRegions).Select(sheet.GetMergedRegion)
            .GroupBy(region => (region.FirstRow, region.FirstColumn)).ToDictionary(g => g.Key, g => g.First());
}
