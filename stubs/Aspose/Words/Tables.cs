// Stand-in for the commercial Aspose.Words library: tables (w:tbl) and their cells, their style and borders.
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Tables;

public class Table
{
    private readonly Document _document;
    private readonly W.Table _table;

    public Table(Document doc) : this(doc, new W.Table(new W.TableProperties(), new W.TableGrid())) { }

    internal Table(Document doc, W.Table table)
    {
        _document = doc;
        _table = table;
    }

    private W.TableProperties Properties => _table.GetFirstChild<W.TableProperties>() ?? _table.PrependChild(new W.TableProperties());

    /// <summary>The table's own style (made on the first change, based on the style it had) with the run formatting of its text.</summary>
    public Style Style => new(new Font(_document, create =>
    {
        var id = Properties.TableStyle?.Val?.Value;
        var style = _document.Styles(create)?.Elements<W.Style>().FirstOrDefault(s => s.StyleId?.Value == id && id.StartsWith("StandInTable"));
        if (style == null && create)
        {
            var newId = "StandInTable" + _document.NewId();
            style = new W.Style(new W.StyleName { Val = newId }) { Type = W.StyleValues.Table, StyleId = newId };
            if (id != null)
                style.Append(new W.BasedOn { Val = id });
            _document.Styles(true).Append(style);
            Properties.TableStyle = new W.TableStyle { Val = newId };
        }
        return create ? style.StyleRunProperties ??= new W.StyleRunProperties() : style?.StyleRunProperties;
    }, () => _table));

    /// <summary>All the table's borders: LineStyle.None takes them away, any other style draws single lines.</summary>
    public void SetBorders(LineStyle lineStyle, double lineWidth, System.Drawing.Color color)
    {
        T Border<T>() where T : W.BorderType, new() => new()
        {
            Val = lineStyle == LineStyle.None ? W.BorderValues.None : W.BorderValues.Single,
            Size = (uint)Math.Round(lineWidth * 8),
            Space = 0,
            Color = color.IsEmpty ? "auto" : $"{color.R:X2}{color.G:X2}{color.B:X2}"
        };
        Properties.TableBorders = new W.TableBorders(Border<W.TopBorder>(), Border<W.LeftBorder>(), Border<W.BottomBorder>(),
            Border<W.RightBorder>(), Border<W.InsideHorizontalBorder>(), Border<W.InsideVerticalBorder>());
    }
}

public class Cell
{
    private readonly W.TableCell _cell;

    internal Cell(Document doc, W.TableCell cell) => _cell = cell;

    public CellFormat CellFormat => new(_cell.TableCellProperties ??= new W.TableCellProperties());

    /// <summary>
    /// Returns nothing in this stub, unlike Aspose.Words, where AppendChild returns the appended
    /// node.
    /// </summary>
    public void AppendChild(Node newChild) => _cell.AppendChild(Node.Take(newChild));
}

public class CellFormat
{
    private readonly W.TableCellProperties _properties;

    internal CellFormat(W.TableCellProperties properties) => _properties = properties;

    /// <summary>Written in fiftieths of a percent.</summary>
    public PreferredWidth PreferredWidth
    {
        set => _properties.TableCellWidth = new W.TableCellWidth { Type = W.TableWidthUnitValues.Pct, Width = ((int)Math.Round(value.Percent * 50)).ToString() };
    }

    public CellVerticalAlignment VerticalAlignment
    {
        // The value set is ignored and Top is always written, unlike Aspose.Words, which applies
        // the alignment given, such as Center or Bottom.
        set => _properties.TableCellVerticalAlignment = new W.TableCellVerticalAlignment
        {
            Val = W.TableVerticalAlignmentValues.Top
        };
    }
}
