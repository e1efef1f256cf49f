/*
 * Takes a snapshot of an Aspose.Words Font's formatting so it can later be written onto another
 * Font, or back onto the same one after changes. The constructor reads the properties once into
 * read-only fields, and Apply assigns the saved values to a target font in a fixed order. Because
 * the snapshot never changes, one instance can be applied any number of times and writes the same
 * values each time. The values captured are whatever the Font getters return at construction time.
 */
using Aspose.Words;
using Themes = Aspose.Words.Themes;

namespace Briraria.Platform.Converter.Converters.TaskToPdf
{
    /// <summary>
    /// Keeps no reference to the source Font after construction, only bools, numbers, enums,
    /// strings and Color structs, so later edits to that font do not change the snapshot.
    /// </summary>
    internal class FontDataSaver {
        private readonly bool _engrave;
        private readonly bool _smallCaps;
        private readonly bool _allCaps;
        private readonly bool _hidden;
        private readonly Underline _underline;
        private readonly System.Drawing.Color _underlineColor;
        private readonly int _scaling;
        private readonly double _spacing;
        private readonly double _lineSpacing;
        private readonly double _position;
        private readonly double _kerning;
        private readonly System.Drawing.Color _highlightColor;
        private readonly bool _subscript;
        private readonly TextEffect _textEffect;
        private readonly bool _bidi;
        private readonly bool _complexScript;
        private readonly bool _noProofing;
        private readonly int _localeId;
        private readonly int _localeIdBi;
        private readonly int _localeIdFarEast;
        private readonly string _styleName;
        private readonly StyleIdentifier _styleIdentifier;
        private readonly bool _superscript;
        private readonly EmphasisMark _emphasisMark;
        private readonly bool _emboss;
        private readonly string _name;
        private readonly string _nameAscii;
        private readonly string _nameBi;
        private readonly string _nameFarEast;
        private readonly string _nameOther;
        /// <summary>
        /// Theme fonts are stored separately from the font names, and Apply writes them after the
        /// names.
        /// </summary>
        private readonly Themes.ThemeFont _themeFont;
        private readonly Themes.ThemeFont _themeFontAscii;
        private readonly Themes.ThemeFont _themeFontFarEast;
        private readonly Themes.ThemeFont _themeFontOther;
        private readonly Themes.ThemeFont _themeFontBi;
        private readonly double _size;
        private readonly bool _snapToGrid;
        private readonly double _sizeBi;
        private readonly bool _boldBi;
        private readonly bool _italic;
        private readonly bool _italicBi;
        private readonly System.Drawing.Color _color;
        private readonly Themes.ThemeColor _themeColor;
        private readonly double _tintAndShade;
        private readonly System.Drawing.Color _autoColor;
        private readonly bool _strikeThrough;
        private readonly bool _doubleStrikeThrough;
        private readonly bool _shadow;
        private readonly bool _outline;
        private readonly bool _bold;

        /// <summary>
        /// Reads each captured property from font, so font must not be null. Nothing is checked or
        /// normalized; each value is stored exactly as its getter returns it.
        /// </summary>
        public FontDataSaver(Font font) {
            _engrave = font.Engrave;
            _smallCaps = font.SmallCaps;
            _allCaps = font.AllCaps;
            _hidden = font.Hidden;
            _underline = font.Underline;
            _underlineColor = font.UnderlineColor;
            _scaling = font.Scaling;
            _spacing = font.Spacing;
            _lineSpacing = font.LineSpacing;
            _position = font.Position;
            _kerning = font.Kerning;
            _highlightColor = font.HighlightColor;
            _subscript = font.Subscript;
            _textEffect = font.TextEffect;
            _bidi = font.Bidi;
            _complexScript = font.ComplexScript;
            _noProofing = font.NoProofing;
            _localeId = font.LocaleId;
            _localeIdBi = font.LocaleIdBi;
            _localeIdFarEast = font.LocaleIdFarEast;
            _styleName = font.StyleName;
            _styleIdentifier = font.StyleIdentifier;
            _superscript = font.Superscript;
            _emphasisMark = font.EmphasisMark;
            _emboss = font.Emboss;
            _name = font.Name;
            _nameAscii = font.NameAscii;
            _nameBi = font.NameBi;
            _nameFarEast = font.NameFarEast;
            _nameOther = font.NameOther;
            _themeFont = font.ThemeFont;
            _themeFontAscii = font.ThemeFontAscii;
            _themeFontFarEast = font.ThemeFontFarEast;
            _themeFontOther = font.ThemeFontOther;
            _themeFontBi = font.ThemeFontBi;
            _size = font.Size;
            _snapToGrid = font.SnapToGrid;
            _sizeBi = font.SizeBi;
            _boldBi = font.BoldBi;
            _italic = font.Italic;
            _italicBi = font.ItalicBi;
            _color = font.Color;
            _themeColor = font.ThemeColor;
            _tintAndShade = font.TintAndShade;
            _autoColor = font.AutoColor;
            _strikeThrough = font.StrikeThrough;
            _doubleStrikeThrough = font.DoubleStrikeThrough;
            _shadow = font.Shadow;
            _outline = font.Outline;
            _bold = font.Bold;
        }

        /// <summary>
        /// Writes the saved values onto font one property at a time, overwriting its current
        /// formatting. If a setter throws, the font is left partly updated, with only the
        /// properties before that setter changed.
        /// </summary>
        public void Apply(Font font) {
            // Name is written before the per-script names and the theme fonts. Those later
            // assignments therefore take precedence over anything that setting Name does to them.
            font.Name = _name;
            font.NameAscii = _nameAscii;
            font.NameBi = _nameBi;
            font.NameFarEast = _nameFarEast;
            font.NameOther = _nameOther;
            font.ThemeFont = _themeFont;
            font.ThemeFontAscii = _themeFontAscii;
            font.ThemeFontFarEast = _themeFontFarEast;
            font.ThemeFontOther = _themeFontOther;
            font.ThemeFontBi = _themeFontBi;
            font.Size = _size;
            font.SizeBi = _sizeBi;
            font.Bold = _bold;
            font.BoldBi = _boldBi;
            font.Italic = _italic;
            font.ItalicBi = _italicBi;
            // Color is written before ThemeColor, so when a theme color was saved it is the last
            // color assignment the font receives.
            font.Color = _color;
            font.ThemeColor = _themeColor;
            // TintAndShade is restored only when a theme color was saved and has just been set.
            // With ThemeColor.None the saved tint is skipped and the target keeps the tint it
            // already had.
            if (_themeColor != Themes.ThemeColor.None) font.TintAndShade = _tintAndShade;
            font.StrikeThrough = _strikeThrough;
            font.DoubleStrikeThrough = _doubleStrikeThrough;
            font.Shadow = _shadow;
            font.Outline = _outline;
            font.Emboss = _emboss;
            font.Engrave = _engrave;
            // Superscript is assigned before Subscript, so if both saved flags were true, the
            // Subscript write is the last one applied.
            font.Superscript = _superscript;
            font.Subscript = _subscript;
            font.SmallCaps = _smallCaps;
            font.AllCaps = _allCaps;
            font.Hidden = _hidden;
            font.Underline = _underline;
            font.UnderlineColor = _underlineColor;
            font.Scaling = _scaling;
            font.Spacing = _spacing;
            font.Position = _position;
            font.Kerning = _kerning;
            font.HighlightColor = _highlightColor;
            font.TextEffect = _textEffect;
            font.Bidi = _bidi;
            font.ComplexScript = _complexScript;
            font.NoProofing = _noProofing;
            font.LocaleId = _localeId;
            font.LocaleIdBi = _localeIdBi;
            font.LocaleIdFarEast = _localeIdFarEast;
            // StyleName is set before StyleIdentifier, so the identifier assignment is the final
            // write to the character style.
            font.StyleName = _styleName;
            font.StyleIdentifier = _styleIdentifier;
            font.SnapToGrid = _snapToGrid;
            font.EmphasisMark = _emphasisMark;
        }



    }
}
