// Stand-in for the commercial Aspose libraries: the one plain text-to-PDF layout that every stand-in renderer
// (Words, Cells, Slides, Html, Pdf's HtmlFragment) uses. It is no real renderer: paragraphs and table rows are laid out
// top to bottom and wrapped onto pages, each run drawn as its own text in DejaVu Sans with its size and colour.
using System.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Aspose.StandIn;

/// <summary>A piece of text with one formatting.</summary>
internal sealed class TextRun
{
    public string Text = "";
    public double Size = 11;
    public bool Bold;
    public bool Italic;
    public Color Color = Color.Black;
}

/// <summary>A paragraph, an image or a table row (when Cells is set), laid out as one block.</summary>
internal sealed class TextBlock
{
    public List<TextRun> Runs = new();
    /// <summary>0 left, 1 centre, 2 right.</summary>
    public int Alignment;
    public double LeftIndent;
    public bool PageBreakBefore;
    /// <summary>Image bytes (any format SkiaSharp decodes) drawn at ImageWidth x ImageHeight points.</summary>
    public byte[] Image;
    public double ImageWidth;
    public double ImageHeight;
    /// <summary>The cells of a table row: each cell's share of the text width (0..1) and its blocks.</summary>
    public List<(double Width, List<TextBlock> Blocks)> Cells;
    public double MinHeight;
}

/// <summary>Page size and margins in points.</summary>
internal sealed class PageLayout
{
    public double Width = 595;
    public double Height = 842;
    public double Left = 56.7, Top = 56.7, Right = 56.7, Bottom = 56.7;
}

internal static class PlainPdf
{
    public const string FontFamily = "DejaVu Sans";
    private static readonly object FontLock = new();

    /// <summary>Lays the blocks out on new pages of a new PDF document.</summary>
    public static PdfDocument Render(IEnumerable<TextBlock> blocks, PageLayout layout = null)
    {
        var document = new PdfDocument();
        RenderInto(document, blocks, layout);
        return document;
    }

    /// <summary>Lays the blocks out on pages appended to the document (without one, only measures); returns how many pages it took.</summary>
    public static int RenderInto(PdfDocument document, IEnumerable<TextBlock> blocks, PageLayout layout = null)
    {
        EnsureFonts();
        var writer = new Writer(document, layout ?? new PageLayout());
        foreach (var block in blocks)
            writer.Place(block);
        writer.Finish();
        return writer.Pages;
    }

    /// <summary>Renders the blocks and saves the PDF to the stream, marked as PDF/A-1 of the given conformance when one is given.</summary>
    public static void Save(IEnumerable<TextBlock> blocks, Stream output, PageLayout layout = null, string pdfAConformance = null)
    {
        using var document = Render(blocks, layout);
        Save(document, output, pdfAConformance);
    }

    /// <summary>Saves the document to the stream, marked as PDF/A-1 of the given conformance (version 1.4) when one is given.</summary>
    public static void Save(PdfDocument document, Stream output, string pdfAConformance)
    {
        XmpPacket packet = null;
        if (pdfAConformance != null)
        {
            document.Version = 14;
            packet = new XmpPacket();
            packet.MarkPdfA(1, pdfAConformance);
        }
        XmpPacket.Save(document, output, packet);
    }

    /// <summary>How many pages the blocks take, without writing a PDF.</summary>
    public static int CountPages(IEnumerable<TextBlock> blocks, PageLayout layout = null) => RenderInto(null, blocks, layout);

    public static XFont Font(TextRun run)
    {
        EnsureFonts();
        var style = (run.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (run.Italic ? XFontStyleEx.Italic : 0);
        return new XFont(FontFamily, run.Size > 0 ? run.Size : 11, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
    }

    public static void EnsureFonts()
    {
        lock (FontLock)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new DejaVuResolver();
        }
    }

    /// <summary>Every family resolves to DejaVu Sans from Debian's fonts-dejavu-core; italic is simulated.</summary>
    private sealed class DejaVuResolver : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu/";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new(isBold ? "DejaVuSans-Bold" : "DejaVuSans", false, isItalic);

        public byte[] GetFont(string faceName) => File.ReadAllBytes(Folder + faceName + ".ttf");
    }

    /// <summary>Keeps the cursor, starts new pages and draws (or, without a document, only measures).</summary>
    private sealed class Writer
    {
        private readonly PdfDocument _document;
        private readonly PageLayout _layout;
        private readonly XGraphics _measure;
        private XGraphics _gfx;
        private double _y;
        public int Pages;

        public Writer(PdfDocument document, PageLayout layout)
        {
            _document = document;
            _layout = layout;
            _measure = XGraphics.CreateMeasureContext(new XSize(layout.Width, layout.Height), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        private double TextWidth => _layout.Width - _layout.Left - _layout.Right;
        private double Bottom => _layout.Height - _layout.Bottom;

        private void NewPage()
        {
            _gfx?.Dispose();
            _gfx = null;
            Pages++;
            _y = _layout.Top;
            if (_document == null)
                return;
            var page = _document.AddPage();
            page.Width = XUnit.FromPoint(_layout.Width);
            page.Height = XUnit.FromPoint(_layout.Height);
            _gfx = XGraphics.FromPdfPage(page);
        }

        public void Place(TextBlock block)
        {
            if (Pages == 0 || block.PageBreakBefore)
                NewPage();
            if (block.Cells != null)
                PlaceRow(block);
            else
                PlaceParagraph(block, _layout.Left + block.LeftIndent, TextWidth - block.LeftIndent, true);
        }

        public void Finish()
        {
            if (Pages == 0)
                NewPage();
            _gfx?.Dispose();
            _gfx = null;
        }

        /// <summary>Draws a paragraph at the cursor within [x, x + width]; returns its height.</summary>
        private double PlaceParagraph(TextBlock block, double x, double width, bool mayBreak)
        {
            if (block.Image != null)
                return PlaceImage(block, x, width, mayBreak);
            double used = 0;
            foreach (var line in WrapLines(block, width))
            {
                var height = line.Count == 0 ? 11 * 1.2 : line.Max(p => p.Run.Size > 0 ? p.Run.Size : 11) * 1.2;
                if (mayBreak && _y + height > Bottom && _y > _layout.Top)
                    NewPage();
                var lineWidth = line.Sum(p => p.Width);
                var left = block.Alignment switch
                {
                    1 => x + (width - lineWidth) / 2,
                    2 => x + width - lineWidth,
                    _ => x
                };
                foreach (var piece in line)
                {
                    if (_gfx != null && piece.Text.Length > 0)
                        _gfx.DrawString(piece.Text, piece.Font, new XSolidBrush(XColor.FromArgb(piece.Run.Color.ToArgb())),
                            left, _y + height - piece.Run.Size * 0.25, XStringFormats.BaseLineLeft);
                    left += piece.Width;
                }
                _y += height;
                used += height;
            }
            return used;
        }

        private double PlaceImage(TextBlock block, double x, double width, bool mayBreak)
        {
            var w = Math.Min(block.ImageWidth > 0 ? block.ImageWidth : width, width);
            var h = block.ImageWidth > 0 ? block.ImageHeight * w / block.ImageWidth : w;
            if (mayBreak && _y + h > Bottom && _y > _layout.Top)
                NewPage();
            if (_gfx != null)
            {
                using var stream = new MemoryStream(block.Image is [0xFF, 0xD8, ..] ? block.Image : ToPng(block.Image)); // JPEG kept as it is
                using var image = XImage.FromStream(stream);
                _gfx.DrawImage(image, x, _y, w, h);
            }
            _y += h;
            return h;
        }

        private static byte[] ToPng(byte[] data)
        {
            using var bitmap = SkiaSharp.SKBitmap.Decode(data);
            if (bitmap == null)
                return data;
            using var encoded = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
            return encoded.ToArray();
        }

        /// <summary>A row: each cell's blocks drawn in its column; the row is as high as its tallest cell.</summary>
        private void PlaceRow(TextBlock row)
        {
            var heights = row.Cells.Select(c => c.Blocks.Sum(b => MeasureHeight(b, c.Width * TextWidth - 4))).ToList();
            var height = Math.Max(row.MinHeight, heights.DefaultIfEmpty(0).Max());
            if (_y + height > Bottom && _y > _layout.Top)
                NewPage();
            var top = _y;
            var x = _layout.Left + row.LeftIndent;
            foreach (var (cellWidth, blocks) in row.Cells)
            {
                _y = top;
                var width = cellWidth * TextWidth;
                foreach (var block in blocks)
                    PlaceParagraph(block, x + 2, width - 4, false);
                x += width;
            }
            _y = top + height;
        }

        private double MeasureHeight(TextBlock block, double width) =>
            block.Image != null
                ? (block.ImageWidth > 0 ? block.ImageHeight * Math.Min(block.ImageWidth, width) / block.ImageWidth : width)
                : WrapLines(block, width).Sum(line => line.Count == 0 ? 11 * 1.2 : line.Max(p => p.Run.Size > 0 ? p.Run.Size : 11) * 1.2);

        private sealed record Piece(TextRun Run, string Text, XFont Font, double Width);

        /// <summary>Breaks the runs into lines at spaces (a word longer than the width is cut), and at '\n' or '\v'.</summary>
        private List<List<Piece>> WrapLines(TextBlock block, double width)
        {
            var lines = new List<List<Piece>> { new() };
            double used = 0;
            foreach (var run in block.Runs)
            {
                var font = Font(run);
                var parts = (run.Text ?? "").Replace("\r", "").Split('\n', '\v');
                for (var p = 0; p < parts.Length; p++)
                {
                    if (p > 0)
                    {
                        lines.Add(new());
                        used = 0;
                    }
                    foreach (var word in SplitKeepingSpaces(parts[p]))
                    {
                        var w = _measure.MeasureString(word, font).Width;
                        if (used + w > width && used > 0 && word.Trim().Length > 0)
                        {
                            lines.Add(new());
                            used = 0;
                        }
                        var text = word;
                        while (w > width && text.Length > 1)
                        {
                            var cut = text.Length - 1;
                            while (cut > 1 && _measure.MeasureString(text[..cut], font).Width > width)
                                cut--;
                            lines[^1].Add(new Piece(run, text[..cut], font, _measure.MeasureString(text[..cut], font).Width));
                            lines.Add(new());
                            text = text[cut..];
                            w = _measure.MeasureString(text, font).Width;
                        }
                        var last = lines[^1];
                        if (last.Count > 0 && ReferenceEquals(last[^1].Run, run))
                            last[^1] = last[^1] with { Text = last[^1].Text + text, Width = _measure.MeasureString(last[^1].Text + text, font).Width };
                        else
                            last.Add(new Piece(run, text, font, w));
                        used += w;
                    }
                }
            }
            return lines;
        }

        /// <summary>"a b  c" gives "a ", "b  ", "c": each word with the spaces after it.</summary>
        private static IEnumerable<string> SplitKeepingSpaces(string text)
        {
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == ' ' && (i + 1 == text.Length || text[i + 1] != ' '))
                {
                    yield return text[start..(i + 1)];
                    start = i + 1;
                }
            }
            if (start < text.Length)
                yield return text[start..];
        }
    }
}
