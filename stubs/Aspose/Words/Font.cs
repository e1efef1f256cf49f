// Stand-in for the commercial Aspose.Words library: character formatting. A Font reads the run properties (w:rPr) it
// belongs to, falling back to the character style, the paragraph style, the table style and the document defaults;
// it writes only what differs from the value it would read, into the run properties.
using System.Drawing;
using System.Globalization;
using DocumentFormat.OpenXml;
using Aspose.Words.Themes;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words;

public class Font
{
    private const string Ns = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private static readonly string[] Underlines = ["none", "single", "words", "double", "dotted", "thick", "dash", "dotDotDash", "dotDash", "wave",
        "dottedHeavy", "dashedHeavy", "dashDotHeavy", "dashDotDotHeavy", "wavyHeavy", "dashLong", "wavyDouble", "dashLongHeavy"];
    private static readonly string[] Effects = ["none", "lights", "blinkBackground", "sparkle", "antsBlack", "antsRed", "shimmer"];
    private static readonly string[] Emphases = ["none", "dot", "comma", "circle", "underDot"];
    private static readonly string[] ThemeColors = ["none", "dark1", "light1", "dark2", "light2", "accent1", "accent2", "accent3", "accent4", "accent5",
        "accent6", "hyperlink", "followedHyperlink", "text1", "background1", "text2", "background2"];
    private static readonly (string Name, int Rgb)[] Highlights = [("black", 0x000000), ("blue", 0x0000FF), ("cyan", 0x00FFFF), ("green", 0x00FF00),
        ("magenta", 0xFF00FF), ("red", 0xFF0000), ("yellow", 0xFFFF00), ("white", 0xFFFFFF), ("darkBlue", 0x000080), ("darkCyan", 0x008080),
        ("darkGreen", 0x008000), ("darkMagenta", 0x800080), ("darkRed", 0x800000), ("darkYellow", 0x808000), ("darkGray", 0x808080), ("lightGray", 0xC0C0C0)];

    private static readonly string[] Slots = ["ascii", "hAnsi", "eastAsia", "cs"];
    private readonly Document _document;
    private readonly Func<bool, OpenXmlCompositeElement> _own;
    private readonly Func<OpenXmlElement> _context;

    /// <param name="own">The properties element this font writes to (made when asked with true).</param>
    /// <param name="context">Where the font sits (run, paragraph, table), for the styles that apply there.</param>
    internal Font(Document document, Func<bool, OpenXmlCompositeElement> own, Func<OpenXmlElement> context)
    {
        _document = document;
        _own = own;
        _context = context;
    }

    public bool Bold { get => On("b"); set => On("b", value); }
    public bool BoldBi { get => On("bCs"); set => On("bCs", value); }
    public bool Italic { get => On("i"); set => On("i", value); }
    public bool ItalicBi { get => On("iCs"); set => On("iCs", value); }
    public bool AllCaps { get => On("caps"); set => On("caps", value); }
    public bool SmallCaps { get => On("smallCaps"); set => On("smallCaps", value); }
    public bool StrikeThrough { get => On("strike"); set => On("strike", value); }
    public bool DoubleStrikeThrough { get => On("dstrike"); set => On("dstrike", value); }
    public bool Outline { get => On("outline"); set => On("outline", value); }
    public bool Shadow { get => On("shadow"); set => On("shadow", value); }
    public bool Emboss { get => On("emboss"); set => On("emboss", value); }
    public bool Engrave { get => On("imprint"); set => On("imprint", value); }
    public bool Hidden { get => On("vanish"); set => On("vanish", value); }
    public bool NoProofing { get => On("noProof"); set => On("noProof", value); }
    public bool Bidi { get => On("rtl"); set => On("rtl", value); }
    public bool ComplexScript { get => On("cs"); set => On("cs", value); }
    /// <summary>On unless switched off.</summary>
    public bool SnapToGrid { get => Raw("snapToGrid") == null || On("snapToGrid"); set { if (value != SnapToGrid) Put("snapToGrid", "val", value ? null : "0"); } }

    public bool Subscript { get => Raw("vertAlign") == "subscript"; set { if (value != Subscript) Put("vertAlign", "val", value ? "subscript" : "baseline"); } }
    public bool Superscript { get => Raw("vertAlign") == "superscript"; set { if (value != Superscript) Put("vertAlign", "val", value ? "superscript" : "baseline"); } }

    /// <summary>In points (w:sz holds half-points); 10 when nothing sets it.</summary>
    public double Size { get => Number("sz", 2, 10); set => Number("sz", 2, value, Size); }
    public double SizeBi { get => Number("szCs", 2, Size); set => Number("szCs", 2, value, SizeBi); }
    /// <summary>Character spacing in points (w:spacing in twips).</summary>
    public double Spacing { get => Number("spacing", 20, 0); set => Number("spacing", 20, value, Spacing); }
    public double Position { get => Number("position", 2, 0); set => Number("position", 2, value, Position); }
    public double Kerning { get => Number("kern", 2, 0); set => Number("kern", 2, value, Kerning); }
    /// <summary>Horizontal scaling in percent.</summary>
    public int Scaling { get => (int)Number("w", 1, 100); set => Number("w", 1, value, Scaling); }
    /// <summary>The height of a line of this font as the plain renderer lays it out.</summary>
    public double LineSpacing => Size * 1.2;

    public Underline Underline { get => (Underline)Pick("u", Underlines); set => Pick("u", Underlines, (int)value, (int)Underline); }
    public TextEffect TextEffect { get => (TextEffect)Pick("effect", Effects); set => Pick("effect", Effects, (int)value, (int)TextEffect); }
    public EmphasisMark EmphasisMark { get => (EmphasisMark)Pick("em", Emphases); set => Pick("em", Emphases, (int)value, (int)EmphasisMark); }
    public ThemeColor ThemeColor { get => (ThemeColor)Pick("color", ThemeColors, "themeColor"); set => Pick("color", ThemeColors, (int)value, (int)ThemeColor, "themeColor"); }

    /// <summary>Color.Empty is automatic colour.</summary>
    public Color Color { get => Hex("color", "val"); set => Hex("color", "val", value); }
    public Color UnderlineColor { get => Hex("u", "color"); set => Hex("u", "color", value); }

    /// <summary>Automatic colour resolves to white on a dark highlight, else to black.</summary>
    public Color AutoColor => HighlightColor is { IsEmpty: false } h && h.GetBrightness() < 0.5 ? Color.White : Color.Black;

    public Color HighlightColor
    {
        get => Highlights.FirstOrDefault(h => h.Name == Raw("highlight")) is { Name: not null } h ? Color.FromArgb(unchecked((int)0xFF000000) | h.Rgb) : Color.Empty;
        set
        {
            if (value.ToArgb() == HighlightColor.ToArgb())
                return;
            Put("highlight", "val", value.IsEmpty ? "none" : Highlights.MinBy(h =>
                Math.Pow((h.Rgb >> 16) - value.R, 2) + Math.Pow(((h.Rgb >> 8) & 0xFF) - value.G, 2) + Math.Pow((h.Rgb & 0xFF) - value.B, 2)).Name);
        }
    }

    /// <summary>Theme colour lighter (positive, w:themeTint) or darker (negative, w:themeShade), -1..1.</summary>
    public double TintAndShade
    {
        get => int.TryParse(Raw("color", "themeTint"), NumberStyles.HexNumber, null, out var tint) ? 1 - tint / 255.0
            : int.TryParse(Raw("color", "themeShade"), NumberStyles.HexNumber, null, out var shade) ? shade / 255.0 - 1 : 0;
        set
        {
            if (Math.Abs(value - TintAndShade) < 0.002)
                return;
            Put("color", "themeTint", value > 0 ? ((int)Math.Round((1 - value) * 255)).ToString("X2") : null);
            Put("color", "themeShade", value < 0 ? ((int)Math.Round((1 + value) * 255)).ToString("X2") : null);
        }
    }

    /// <summary>The Latin font; set, it names the font for every script.</summary>
    public string Name { get => FontName("ascii"); set => Array.ForEach(Slots, slot => SetFontName(slot, value)); }

    public string NameAscii { get => FontName("ascii"); set => SetFontName("ascii", value); }
    public string NameOther { get => FontName("hAnsi"); set => SetFontName("hAnsi", value); }
    public string NameFarEast { get => FontName("eastAsia"); set => SetFontName("eastAsia", value); }
    public string NameBi { get => FontName("cs"); set => SetFontName("cs", value); }

    public ThemeFont ThemeFont { get => GetThemeFont("ascii"); set => Array.ForEach(Slots, slot => SetThemeFont(slot, value)); }

    public ThemeFont ThemeFontAscii { get => GetThemeFont("ascii"); set => SetThemeFont("ascii", value); }
    public ThemeFont ThemeFontOther { get => GetThemeFont("hAnsi"); set => SetThemeFont("hAnsi", value); }
    public ThemeFont ThemeFontFarEast { get => GetThemeFont("eastAsia"); set => SetThemeFont("eastAsia", value); }
    public ThemeFont ThemeFontBi { get => GetThemeFont("cs"); set => SetThemeFont("cs", value); }

    /// <summary>Windows locale ids, kept in w:lang as culture names; 0 when none is set.</summary>
    public int LocaleId { get => Locale("val"); set => Locale("val", value); }
    public int LocaleIdBi { get => Locale("bidi"); set => Locale("bidi", value); }
    public int LocaleIdFarEast { get => Locale("eastAsia"); set => Locale("eastAsia", value); }

    /// <summary>The character style (w:rStyle) by its name.</summary>
    public string StyleName
    {
        get => Style(Raw("rStyle"))?.StyleName?.Val?.Value;
        set
        {
            if (value != StyleName)
                SetStyle(CharacterStyles().FirstOrDefault(s => s.StyleName?.Val?.Value == value || s.StyleId?.Value == value));
        }
    }

    /// <summary>The character style by its place among the document's character styles (1 the first; 0 none).</summary>
    public StyleIdentifier StyleIdentifier
    {
        // Here the value is the 1-based place among the document's character styles. In
        // Aspose.Words, StyleIdentifier names a built-in style, whatever its place in the style
        // list.
        get => (StyleIdentifier)(CharacterStyles().FindIndex(s => s.StyleId?.Value == Raw("rStyle")) + 1);
        set
        {
            if (value != StyleIdentifier)
                SetStyle(CharacterStyles().ElementAtOrDefault((int)value - 1));
        }
    }

    private void SetStyle(W.Style style)
    {
        if (style == null)
            Child(_own(false), "rStyle")?.Remove();
        else
            Put("rStyle", "val", style.StyleId);
    }

    private List<W.Style> CharacterStyles() =>
        _document.Styles(false)?.Elements<W.Style>().Where(s => s.Type?.Value == W.StyleValues.Character).ToList() ?? [];

    private W.Style Style(string id) => _document.FindStyle(id);

    // ---- reading: the own properties, then what applies where the font sits

    private IEnumerable<OpenXmlElement> Chain()
    {
        var own = _own(false);
        if (own != null)
            yield return own;
        var context = _context();
        foreach (var p in StyleChain(Child(own, "rStyle") is { } rStyle ? Attribute(rStyle, "val") : null))
            yield return p;
        var paragraph = context as W.Paragraph ?? context?.Ancestors<W.Paragraph>().FirstOrDefault();
        foreach (var p in StyleChain(_document.ParagraphStyleId(paragraph)))
            yield return p;
        var table = context as W.Table ?? context?.Ancestors<W.Table>().FirstOrDefault();
        foreach (var p in StyleChain(table?.GetFirstChild<W.TableProperties>()?.TableStyle?.Val?.Value))
            yield return p;
        if (_document.Styles(false)?.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle is { } defaults)
            yield return defaults;
    }

    private IEnumerable<OpenXmlElement> StyleChain(string id)
    {
        for (var depth = 0; depth < 10 && Style(id) is { } style; depth++)
        {
            if (style.StyleRunProperties != null)
                yield return style.StyleRunProperties;
            id = style.BasedOn?.Val?.Value;
        }
    }

    private static OpenXmlElement Child(OpenXmlElement properties, string name) =>
        properties?.ChildElements.FirstOrDefault(c => c.LocalName == name && c.NamespaceUri == Ns);

    private static string Attribute(OpenXmlElement e, string name) =>
        e.GetAttributes().FirstOrDefault(a => a.LocalName == name) is { LocalName: not null } a ? a.Value : null;

    /// <summary>The attribute from the first level that has the element; "" for an element without its w:val.</summary>
    private string Raw(string element, string attribute = "val")
    {
        foreach (var level in Chain())
        {
            if (Child(level, element) is not { } e)
                continue;
            if (Attribute(e, attribute) is { } value)
                return value;
            if (attribute == "val")
                return "";
        }
        return null;
    }

    private bool On(string element) => Raw(element) is { } v && v is not ("0" or "false" or "off");

    private void On(string element, bool value)
    {
        if (value != On(element))
            Put(element, "val", value ? null : "0");
    }

    private double Number(string element, double scale, double fallback) =>
        double.TryParse(Raw(element), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v / scale : fallback;

    private void Number(string element, double scale, double value, double current)
    {
        if (value != current)
            Put(element, "val", ((long)Math.Round(value * scale)).ToString(CultureInfo.InvariantCulture));
    }

    private static int Index(string value, string[] names) => value == null ? 0 : Math.Max(0, Array.IndexOf(names, value));

    private int Pick(string element, string[] names, string attribute = "val") => Index(Raw(element, attribute), names);

    private void Pick(string element, string[] names, int value, int current, string attribute = "val")
    {
        if (value != current && value >= 0 && value < names.Length)
            Put(element, attribute, names[value]);
    }

    private Color Hex(string element, string attribute) =>
        Raw(element, attribute) is { Length: 6 } v && int.TryParse(v, NumberStyles.HexNumber, null, out var rgb)
            ? Color.FromArgb(unchecked((int)0xFF000000) | rgb) : Color.Empty;

    private void Hex(string element, string attribute, Color value)
    {
        if (value.ToArgb() != Hex(element, attribute).ToArgb())
            Put(element, attribute, value.IsEmpty ? "auto" : $"{value.R:X2}{value.G:X2}{value.B:X2}");
    }

    private string FontName(string slot)
    {
        foreach (var level in Chain())
        {
            if (Child(level, "rFonts") is not { } fonts)
                continue;
            if (Attribute(fonts, ThemeSlot(slot)) is { } theme && ThemeTypeface(theme, slot) is { } typeface)
                return typeface;
            if (Attribute(fonts, slot) is { } name)
                return name;
        }
        return "Times New Roman";
    }

    private void SetFontName(string slot, string value)
    {
        if (value == FontName(slot) && GetThemeFont(slot) == 0)
            return;
        Put("rFonts", slot, value);
        Put("rFonts", ThemeSlot(slot), null);
    }

    private ThemeFont GetThemeFont(string slot)
    {
        foreach (var level in Chain())
        {
            if (Child(level, "rFonts") is not { } fonts)
                continue;
            if (Attribute(fonts, ThemeSlot(slot)) is { } theme)
                return (ThemeFont)(theme.StartsWith("major") ? 1 : 2);
            if (Attribute(fonts, slot) != null)
                return 0;
        }
        return 0;
    }

    private void SetThemeFont(string slot, ThemeFont value)
    {
        if (value != GetThemeFont(slot))
            Put("rFonts", ThemeSlot(slot), (int)value switch
            {
                1 => "major", 2 => "minor", _ => null
            } is { } kind ? kind + slot switch { "eastAsia" => "EastAsia", "cs" => "Bidi", _ => "HAnsi" } : null);
    }

    private static string ThemeSlot(string slot) => slot == "cs" ? "cstheme" : slot + "Theme";

    /// <summary>The typeface the theme part gives for "majorHAnsi", "minorBidi"...</summary>
    private string ThemeTypeface(string theme, string slot)
    {
        var scheme = _document.Main.ThemePart?.Theme?.ThemeElements?.FontScheme;
        DocumentFormat.OpenXml.Drawing.FontCollectionType fonts = theme.StartsWith("major") ? scheme?.MajorFont : scheme?.MinorFont;
        var typeface = slot switch { "eastAsia" => fonts?.EastAsianFont?.Typeface, "cs" => fonts?.ComplexScriptFont?.Typeface, _ => fonts?.LatinFont?.Typeface };
        return string.IsNullOrEmpty(typeface?.Value) ? null : typeface.Value;
    }

    private int Locale(string attribute)
    {
        try
        {
            return Raw("lang", attribute) is { Length: > 0 } name ? CultureInfo.GetCultureInfo(name).LCID : 0;
        }
        catch (CultureNotFoundException)
        {
            return 0;
        }
    }

    private void Locale(string attribute, int value)
    {
        if (value == Locale(attribute))
            return;
        try
        {
            Put("lang", attribute, value == 0 ? null : CultureInfo.GetCultureInfo(value).Name);
        }
        catch (CultureNotFoundException)
        {
        }
    }

    // ---- writing into the own properties

    /// <summary>Sets the attribute (null takes it out) of the element, which is made in its schema place when missing.</summary>
    private void Put(string element, string attribute, string value)
    {
        var own = _own(true);
        var e = Child(own, element);
        if (e == null)
        {
            if (value == null && attribute != "val")
                return;
            e = new W.RunProperties($"<w:rPr xmlns:w=\"{Ns}\"><w:{element}/></w:rPr>").FirstChild!.CloneNode(true);
            if (!own.AddChild(e, false))
                own.AppendChild(e);
        }
        if (value != null)
            e.SetAttribute(new OpenXmlAttribute("w", attribute, Ns, value));
        else if (Attribute(e, attribute) != null)
            e.RemoveAttribute(attribute, Ns);
    }
}
