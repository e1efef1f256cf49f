// Stand-in for the commercial Aspose.Cells library: the workbook over NPOI (xls by HSSF, xlsx by XSSF; HTML tables read
// with HtmlAgilityPack), saved as xlsx or xls by NPOI, as ODS by a plain writer and as PDF by the plain renderer.
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells;

public class Workbook : IDisposable
{
    internal IWorkbook Book { get; }

    public Workbook(string file) : this(file, (LoadOptions)null) { }
    public Workbook(Stream stream) : this(stream, (LoadOptions)null) { }
    public Workbook(string file, LoadOptions loadOptions) : this(Read(file, s => Open(s, loadOptions))) { }
    public Workbook(Stream stream, LoadOptions loadOptions) : this(Open(stream, loadOptions)) { }
    public Workbook(string file, HtmlLoadOptions loadOptions) : this(Read(file, HtmlTables.Load)) { }
    public Workbook(Stream stream, HtmlLoadOptions loadOptions) : this(HtmlTables.Load(stream)) { }

    private Workbook(IWorkbook book)
    {
        Book = book;
        Worksheets = new WorksheetCollection(book);
    }

    public WorksheetCollection Worksheets { get; }

    /// <summary>Saves in the format of the extension: .xlsx, .xls, .ods or .pdf.</summary>
    public void Save(string fileName)
    {
        // Other extensions throw here, unlike Aspose.Cells, which also saves by extension to
        // formats such as .csv and .html.
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        if (extension is not (".xlsx" or ".xls" or ".ods" or ".pdf"))
            throw new NotSupportedException($"Cannot save a workbook as '{extension}': .xlsx, .xls, .ods and .pdf are supported.");
        using var stream = File.Create(fileName);
        if (extension == ".pdf")
            Save(stream, new PdfSaveOptions());
        else if (extension == ".xls")
            (Book as HSSFWorkbook ?? Copy(Book, new HSSFWorkbook())).Write(stream, true);
        else
            Save(stream, extension == ".ods" ? SaveFormat.Ods : SaveFormat.Xlsx);
    }

    public void Save(string fileName, SaveFormat saveFormat)
    {
        using var stream = File.Create(fileName);
        Save(stream, saveFormat);
    }

    public void Save(Stream stream, SaveFormat saveFormat)
    {
        if (saveFormat == SaveFormat.Ods)
            OdsWriter.Write(Book, stream);
        else
            (Book as XSSFWorkbook ?? Copy(Book, new XSSFWorkbook())).Write(stream, true);
    }

    public void Save(string fileName, PdfSaveOptions saveOptions)
    {
        using var stream = File.Create(fileName);
        Save(stream, saveOptions);
    }

    public void Save(Stream stream, PdfSaveOptions saveOptions) => SheetPdf.Save(Book, stream, saveOptions.PdfAConformance);

    public void Dispose() => Book.Close();

    private static IWorkbook Read(string file, Func<Stream, IWorkbook> load)
    {
        using var stream = File.OpenRead(file);
        return load(stream);
    }

    /// <summary>An xls (OLE2 signature) or xlsx (zip signature) workbook, whatever the file is called.</summary>
    private static IWorkbook Open(Stream stream, LoadOptions options)
    {
        // NPOI closes the stream it reads, so it reads a copy and the caller's stream stays open.
        var copy = new MemoryStream();
        stream.CopyTo(copy);
        copy.Position = 0;
        stream = copy;
        var signature = new byte[8];
        stream.ReadAtLeast(signature, 8, false);
        stream.Position = 0;
        var ole = BitConverter.ToUInt64(signature) == 0xE11AB1A1E011CFD0;
        var zip = signature[0] == 'P' && signature[1] == 'K';
        if (options?.Format == LoadFormat.Excel97To2003 && !ole)
            throw new InvalidDataException("The workbook is not in the Excel 97-2003 (.xls) format.");
        // Only xls and xlsx are read here; Aspose.Cells also detects and opens other formats, such
        // as ODS.
        IWorkbook book = ole ? new HSSFWorkbook(stream)
            : zip ? new XSSFWorkbook(stream)
            : throw new InvalidDataException("The workbook is neither an Excel 97-2003 (.xls) nor an Office Open XML (.xlsx) file.");
        if (options?.EvaluateFormulas == true)
        {
            var evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
            foreach (var cell in CellText.Cells(book).Where(c => c.CellType == CellType.Formula))
                CellText.ResultType(cell, evaluator);
        }
        return book;
    }

    /// <summary>Copies sheets, cells (formulas with their results), styles, widths, heights, merges and print setup.</summary>
    private static IWorkbook Copy(IWorkbook source, IWorkbook target)
    {
        // Moving between xls and xlsx carries only what this method copies, so images, charts,
        // comments and conditional formats are dropped; Aspose.Cells keeps them.
        var styles = new Dictionary<short, ICellStyle>();
        var formats = target.CreateDataFormat();
        for (var i = 0; i < source.NumberOfSheets; i++)
        {
            var from = source.GetSheetAt(i);
            var to = target.CreateSheet(from.SheetName);
            to.DefaultColumnWidth = from.DefaultColumnWidth;
            to.DefaultRowHeight = from.DefaultRowHeight;
            var columns = 0;
            foreach (IRow row in from)
            {
                var copy = to.CreateRow(row.RowNum);
                if (row.Height != from.DefaultRowHeight)
                    copy.Height = row.Height;
                copy.ZeroHeight = row.ZeroHeight;
                columns = Math.Max(columns, row.LastCellNum);
                foreach (var cell in row)
                {
                    var c = copy.CreateCell(cell.ColumnIndex);
                    c.CellStyle = Style(cell.CellStyle);
                    CopyValue(cell, c);
                }
            }
            for (var c = 0; c < columns; c++)
            {
                if (from.GetColumnWidth(c) != from.DefaultColumnWidth * 256)
                    to.SetColumnWidth(c, from.GetColumnWidth(c));
                to.SetColumnHidden(c, from.IsColumnHidden(c));
            }
            for (var m = 0; m < from.NumMergedRegions; m++)
                to.AddMergedRegion(from.GetMergedRegion(m));
            to.FitToPage = from.FitToPage;
            var (setup, newSetup) = (from.PrintSetup, to.PrintSetup);
            (newSetup.Scale, newSetup.FitWidth, newSetup.FitHeight) = (setup.Scale, setup.FitWidth, setup.FitHeight);
            (newSetup.Landscape, newSetup.PaperSize) = (setup.Landscape, setup.PaperSize);
        }
        return target;

        ICellStyle Style(ICellStyle style)
        {
            if (styles.TryGetValue(style.Index, out var copy))
                return copy;
            copy = styles[style.Index] = target.CreateCellStyle();
            copy.DataFormat = formats.GetFormat(style.GetDataFormatString());
            copy.Alignment = style.Alignment;
            copy.VerticalAlignment = style.VerticalAlignment;
            copy.WrapText = style.WrapText;
            (copy.BorderLeft, copy.BorderRight) = (style.BorderLeft, style.BorderRight);
            (copy.BorderTop, copy.BorderBottom) = (style.BorderTop, style.BorderBottom);
            var font = style.GetFont(source);
            var newFont = target.CreateFont();
            (newFont.FontName, newFont.FontHeight, newFont.Color) = (font.FontName, font.FontHeight, font.Color);
            (newFont.IsBold, newFont.IsItalic) = (font.IsBold, font.IsItalic);
            (newFont.IsStrikeout, newFont.Underline) = (font.IsStrikeout, font.Underline);
            copy.SetFont(newFont);
            return copy;
        }
    }

    private static void CopyValue(ICell from, ICell to)
    {
        var type = from.CellType;
        if (type == CellType.Formula)
        {
            try
            {
                to.SetCellFormula(from.CellFormula);
            }
            catch (Exception)
            {
                // A formula the other format cannot parse keeps its result only.
            }
            type = from.CachedFormulaResultType;
        }
        switch (type)
        {
            case CellType.Numeric:
                to.SetCellValue(from.NumericCellValue);
                break;
            case CellType.String:
                to.SetCellValue(from.StringCellValue);
                break;
            case CellType.Boolean:
                to.SetCellValue(from.BooleanCellValue);
                break;
            case CellType.Error:
                to.SetCellErrorValue(from.ErrorCellValue);
                break;
        }
    }
}
