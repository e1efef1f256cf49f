// Stand-in for the commercial Aspose.Cells library; it renders plainly: each visible sheet's used range becomes rows of
// the plain layout (StandIn.PlainPdf), columns as wide as the sheet's widths (scaled by the zoom, or to the page when the
// print setup fits to pages), too many columns for a page going on to further pages; no gridlines, images or charts.
using Aspose.StandIn;
using NPOI.SS.UserModel;
using PdfSharp.Pdf;

namespace Aspose.Cells;

internal static class SheetPdf
{
    /// <summary>A column width unit, one digit of the default font, in points: a digit of DejaVu Sans at 11 points.</summary>
    private const double PointsPerCharacter = 7;

    public static int CountPages(IWorkbook book) => Sheets(book).Sum(sheet => PlainPdf.CountPages(sheet.Blocks, sheet.Layout));

    public static void Save(IWorkbook book, Stream output, string pdfAConformance)
    {
        using var document = new PdfDocument();
        foreach (var (blocks, layout) in Sheets(book))
            PlainPdf.RenderInto(document, blocks, layout);
        PlainPdf.Save(document, output, pdfAConformance);
    }

    /// <summary>Each visible sheet with text, laid out on its own pages; one blank page when there is none.</summary>
    private static List<(List<TextBlock> Blocks, PageLayout Layout)> Sheets(IWorkbook book)
    {
        var formatter = new DataFormatter();
        var evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
        var sheets = new List<(List<TextBlock>, PageLayout)>();
        for (var i = 0; i < book.NumberOfSheets; i++)
        {
            if (book.IsSheetHidden(i))
                continue;
            var sheet = book.GetSheetAt(i);
            var layout = new PageLayout
            {
                Left = sheet.GetMargin(MarginType.LeftMargin) * 72,
                Right = sheet.GetMargin(MarginType.RightMargin) * 72,
                Top = sheet.GetMargin(MarginType.TopMargin) * 72,
                Bottom = sheet.GetMargin(MarginType.BottomMargin) * 72,
            };
            if (sheet.PrintSetup.Landscape)
                (layout.Width, layout.Height) = (layout.Height, layout.Width);
            var blocks = Blocks(sheet, layout, formatter, evaluator);
            if (blocks.Count > 0)
                sheets.Add((blocks, layout));
        }
        if (sheets.Count == 0)
            sheets.Add((new List<TextBlock>(), new PageLayout()));
        return sheets;
    }

    private static List<TextBlock> Blocks(ISheet sheet, PageLayout layout, DataFormatter formatter, IFormulaEvaluator evaluator)
    {
        var texts = sheet.Cast<IRow>().SelectMany(row => row).Select(cell => (Cell: cell, Text: CellText.Text(cell, formatter, evaluator)))
            .Where(c => c.Text.Length > 0).ToDictionary(c => (Row: c.Cell.RowIndex, Column: c.Cell.ColumnIndex));
        var blocks = new List<TextBlock>();
        if (texts.Count == 0)
            return blocks;
        int firstRow = texts.Keys.Min(k => k.Row), lastRow = texts.Keys.Max(k => k.Row);
        int firstColumn = texts.Keys.Min(k => k.Column), lastColumn = texts.Keys.Max(k => k.Column);
        var widths = Enumerable.Range(firstColumn, lastColumn - firstColumn + 1)
            .Select(c => sheet.IsColumnHidden(c) ? 0 : sheet.GetColumnWidth(c) / 256.0 * PointsPerCharacter).ToArray();
        var heights = Enumerable.Range(firstRow, lastRow - firstRow + 1).Select(sheet.GetRow)
            .Select(row => row == null ? sheet.DefaultRowHeightInPoints : row.ZeroHeight ? 0 : row.HeightInPoints).ToArray();
        var textWidth = layout.Width - layout.Left - layout.Right;
        var textHeight = layout.Height - layout.Top - layout.Bottom;

        // Fitting shrinks (never enlarges) to the pages wide and tall asked for; 0 leaves that direction free.
        var setup = sheet.PrintSetup;
        var wide = setup.FitWidth > 0 && widths.Sum() > 0 ? setup.FitWidth * textWidth / widths.Sum() : 1;
        var tall = setup.FitHeight > 0 && heights.Sum() > 0 ? setup.FitHeight * textHeight / heights.Sum() : 1;
        var scale = Math.Max(0.1, sheet.FitToPage ? Math.Min(1, Math.Min(wide, tall)) : setup.Scale > 0 ? setup.Scale / 100.0 : 1);

        // Columns in bands as wide as the page: all rows of the first band, then of the next.
        var bands = new List<(int First, int Last)>();
        var start = firstColumn;
        double used = 0;
        for (var c = firstColumn; c <= lastColumn; c++)
        {
            var width = widths[c - firstColumn] * scale;
            if (c > start && used + width > textWidth + 0.01)
            {
                bands.Add((start, c - 1));
                (start, used) = (c, 0);
            }
            used += width;
        }
        bands.Add((start, lastColumn));

        var merges = CellText.Merges(sheet);
        foreach (var (first, last) in bands)
        {
            var pageBreak = blocks.Count > 0;
            for (var r = firstRow; r <= lastRow; r++)
            {
                if (heights[r - firstRow] == 0)
                    continue;
                var cells = new List<(double, List<TextBlock>)>();
                for (var c = first; c <= last; c++)
                {
                    var end = merges.TryGetValue((r, c), out var merge) ? Math.Clamp(merge.LastColumn, c, last) : c;
                    var width = Enumerable.Range(c, end - c + 1).Sum(k => widths[k - firstColumn]) * scale;
                    if (width > 0)
                    {
                        var content = new List<TextBlock>();
                        if (texts.TryGetValue((r, c), out var text))
                            content.Add(Block(text.Cell, text.Text, scale, sheet.Workbook));
                        cells.Add((Math.Min(1, width / textWidth), content));
                    }
                    c = end;
                }
                blocks.Add(new TextBlock { Cells = cells, MinHeight = heights[r - firstRow] * scale, PageBreakBefore = pageBreak });
                pageBreak = false;
            }
        }
        return blocks;
    }

    /// <summary>The cell's text in its font's size (scaled), bold and italic, aligned as the cell (numbers right by default).</summary>
    private static TextBlock Block(ICell cell, string text, double scale, IWorkbook book)
    {
        var font = cell.CellStyle.GetFont(book);
        var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
        return new TextBlock
        {
            Alignment = cell.CellStyle.Alignment switch
            {
                HorizontalAlignment.Center or HorizontalAlignment.CenterSelection => 1,
                HorizontalAlignment.Right => 2,
                HorizontalAlignment.General when type == CellType.Numeric => 2,
                _ => 0
            },
            Runs = { new TextRun { Text = text, Size = font.FontHeightInPoints * scale, Bold = font.IsBold, Italic = font.IsItalic } },
        };
    }
}
