// Stand-in for the commercial Aspose.Cells library: a plain writer of an OpenDocument spreadsheet (.ods): the mimetype
// stored first, the manifest, and content.xml with each sheet's column widths, rows and cell values (formulas as results).
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells;

internal static class OdsWriter
{
    private const string MimeType = "application/vnd.oasis.opendocument.spreadsheet";
    private const string Urn = "urn:oasis:names:tc:opendocument:xmlns:";
    private static readonly XNamespace Office = Urn + "office:1.0", Table = Urn + "table:1.0", Text = Urn + "text:1.0",
        Style = Urn + "style:1.0", Manifest = Urn + "manifest:1.0";

    public static void Write(IWorkbook book, Stream output)
    {
        using var zip = new ZipArchive(output, ZipArchiveMode.Create, true);
        using (var mimetype = zip.CreateEntry("mimetype", CompressionLevel.NoCompression).Open())
            mimetype.Write(Encoding.ASCII.GetBytes(MimeType));
        Add(zip, "META-INF/manifest.xml", new XElement(Manifest + "manifest",
            new XAttribute(XNamespace.Xmlns + "manifest", Manifest), new XAttribute(Manifest + "version", "1.2"),
            Entry("/", MimeType, new XAttribute(Manifest + "version", "1.2")), Entry("content.xml", "text/xml")));
        Add(zip, "content.xml", Content(book));
    }

    private static XElement Entry(string path, string type, params object[] more) =>
        new(Manifest + "file-entry", new XAttribute(Manifest + "full-path", path), new XAttribute(Manifest + "media-type", type), more);

    private static void Add(ZipArchive zip, string name, XElement root)
    {
        using var stream = zip.CreateEntry(name).Open();
        using var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
        root.Save(writer);
    }

    private static XElement Content(IWorkbook book)
    {
        var formatter = new DataFormatter();
        var evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
        var widths = new List<string>();
        var sheets = new List<XElement>();
        for (var i = 0; i < book.NumberOfSheets; i++)
        {
            var sheet = book.GetSheetAt(i);
            var merges = CellText.Merges(sheet);
            var covered = merges.Values.SelectMany(m => Enumerable.Range(m.FirstRow, m.LastRow - m.FirstRow + 1)
                .SelectMany(r => Enumerable.Range(m.FirstColumn, m.LastColumn - m.FirstColumn + 1).Select(c => (r, c))))
                .Except(merges.Keys).ToHashSet();
            var rows = sheet.Cast<IRow>().ToList();
            var table = new XElement(Table + "table", new XAttribute(Table + "name", sheet.SheetName));
            for (var c = 0; c < Math.Max(1, rows.Select(r => (int)r.LastCellNum).Append(0).Max()); c++)
            {
                // A width is in 1/256 of a character of the default font, about 7 pixels (0.1852 cm).
                var width = (sheet.GetColumnWidth(c) / 256.0 * 0.1852).ToString("0.###", CultureInfo.InvariantCulture) + "cm";
                if (!widths.Contains(width))
                    widths.Add(width);
                table.Add(new XElement(Table + "table-column", new XAttribute(Table + "style-name", "co" + widths.IndexOf(width))));
            }
            var next = 0;
            foreach (var row in rows)
            {
                if (row.RowNum > next)
                    table.Add(EmptyRows(row.RowNum - next));
                var cells = Enumerable.Range(0, Math.Max(0, (int)row.LastCellNum)).Select(c => covered.Contains((row.RowNum, c))
                    ? new XElement(Table + "covered-table-cell")
                    : Cell(row.GetCell(c), merges.GetValueOrDefault((row.RowNum, c)), formatter, evaluator)).ToList();
                table.Add(new XElement(Table + "table-row", cells.Count > 0 ? cells : new XElement(Table + "table-cell")));
                next = row.RowNum + 1;
            }
            if (rows.Count == 0)
                table.Add(EmptyRows(1));
            sheets.Add(table);
        }
        return new XElement(Office + "document-content",
            new[] { Office, Table, Text, Style }.Select(ns => new XAttribute(XNamespace.Xmlns + ns.NamespaceName[Urn.Length..^4], ns)),
            new XAttribute(Office + "version", "1.2"),
            new XElement(Office + "automatic-styles", widths.Select((width, n) => new XElement(Style + "style",
                new XAttribute(Style + "name", "co" + n), new XAttribute(Style + "family", "table-column"),
                new XElement(Style + "table-column-properties", new XAttribute(Style + "column-width", width))))),
            new XElement(Office + "body", new XElement(Office + "spreadsheet", sheets)));
    }

    private static XElement EmptyRows(int count) =>
        new(Table + "table-row", new XAttribute(Table + "number-rows-repeated", count), new XElement(Table + "table-cell"));

    /// <summary>
    /// Formulas are written as their results only and cells carry no style here; Aspose.Cells keeps
    /// both the formula and the cell formatting in an ODS file.
    /// </summary>
    private static XElement Cell(ICell cell, CellRangeAddress merge, DataFormatter formatter, IFormulaEvaluator evaluator)
    {
        var element = new XElement(Table + "table-cell");
        if (merge != null)
            element.Add(new XAttribute(Table + "number-columns-spanned", merge.LastColumn - merge.FirstColumn + 1),
                new XAttribute(Table + "number-rows-spanned", merge.LastRow - merge.FirstRow + 1));
        if (cell == null)
            return element;
        var text = CellText.Text(cell, formatter, evaluator);
        var (type, attribute, value) = CellText.ResultType(cell, evaluator) switch
        {
            CellType.Numeric when DateUtil.IsCellDateFormatted(cell) =>
                ("date", "date-value", cell.DateCellValue?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
            CellType.Numeric => ("float", "value", cell.NumericCellValue.ToString("R", CultureInfo.InvariantCulture)),
            CellType.Boolean => ("boolean", "boolean-value", cell.BooleanCellValue ? "true" : "false"),
            CellType.String or CellType.Error => ("string", null, null),
            _ => (null, null, null)
        };
        if (type == null)
            return element;
        element.Add(new XAttribute(Office + "value-type", type), attribute == null ? null : new XAttribute(Office + attribute, value));
        element.Add(text.Split('\n').Select(line => new XElement(Text + "p", line)));
        return element;
    }
}
