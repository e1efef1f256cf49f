// Stand-in for the commercial Aspose.Cells library: an HTML document read with HtmlAgilityPack into a workbook, each
// <table> a sheet of its own (colspan and rowspan as merged cells, <th> bold, plain numbers as numbers).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells;

internal static class HtmlTables
{
    private static readonly Regex Number = new(@"^[-+]?(0|[1-9]\d*)(\.\d+)?$");

    public static IWorkbook Load(Stream stream)
    {
        var html = new HtmlDocument();
        html.Load(stream, Encoding.UTF8);
        var book = new XSSFWorkbook();
        var bold = book.CreateCellStyle();
        var font = book.CreateFont();
        font.IsBold = true;
        bold.SetFont(font);
        var tables = html.DocumentNode.SelectNodes("//table");
        if (tables == null)
        {
            // No table: the text's lines down the first column.
            var sheet = book.CreateSheet("Sheet1");
            var lines = Text(html.DocumentNode.SelectSingleNode("//body") ?? html.DocumentNode).Split('\n');
            foreach (var line in lines.Where(l => l.Length > 0))
                SetValue(sheet.CreateRow(sheet.PhysicalNumberOfRows).CreateCell(0), line);
            return book;
        }
        foreach (var table in tables)
        {
            var sheet = book.CreateSheet("Sheet" + (book.NumberOfSheets + 1));
            var taken = new HashSet<(int, int)>();
            var r = 0;
            foreach (var tr in table.SelectNodes("./tr|./thead/tr|./tbody/tr|./tfoot/tr") ?? Enumerable.Empty<HtmlNode>())
            {
                var row = sheet.CreateRow(r);
                var c = 0;
                foreach (var td in tr.ChildNodes.Where(n => n.Name is "td" or "th"))
                {
                    while (taken.Contains((r, c)))
                        c++;
                    var cell = row.CreateCell(c);
                    SetValue(cell, Text(td));
                    if (td.Name == "th")
                        cell.CellStyle = bold;
                    var columns = Span(td, "colspan");
                    var rows = Span(td, "rowspan");
                    if (columns > 1 || rows > 1)
                    {
                        sheet.AddMergedRegion(new CellRangeAddress(r, r + rows - 1, c, c + columns - 1));
                        for (var i = 0; i < rows; i++)
                            for (var j = 0; j < columns; j++)
                                taken.Add((r + i, c + j));
                    }
                    c += columns;
                }
                r++;
            }
        }
        return book;
    }

    private static int Span(HtmlNode cell, string name) =>
        int.TryParse(cell.GetAttributeValue(name, "1"), out var span) ? Math.Clamp(span, 1, 1000) : 1;

    private static void SetValue(ICell cell, string text)
    {
        if (Number.IsMatch(text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            cell.SetCellValue(number);
        else if (text.Length > 0)
            cell.SetCellValue(text);
    }

    /// <summary>The node's text, spaces collapsed, a line break for each &lt;br&gt; and around each block.</summary>
    private static string Text(HtmlNode node)
    {
        var text = new StringBuilder();
        foreach (var n in node.DescendantsAndSelf())
        {
            if (n.NodeType == HtmlNodeType.Text && n.ParentNode.Name is not ("script" or "style"))
                text.Append(Regex.Replace(HtmlEntity.DeEntitize(n.InnerText), @"\s+", " "));
            else if (n.Name is "br" or "p" or "div" or "li" or "tr" or "h1" or "h2" or "h3")
                text.Append('\n');
        }
        var lines = text.ToString().Split('\n').Select(line => Regex.Replace(line, " +", " ").Trim());
        return string.Join("\n", lines.Where(line => line.Length > 0));
    }
}
