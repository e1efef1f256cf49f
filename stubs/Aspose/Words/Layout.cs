// Stand-in for the commercial Aspose.Words library: saving as PDF renders plainly (the shared layout in
// StandIn/PlainPdf.cs: paragraphs, table rows of cells and images, one after another, wrapping onto pages);
// ODT and RTF are plain writers of the paragraphs' text.
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using Aspose.StandIn;
using Aspose.Words.Saving;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words;

internal sealed class WordLayout
{
    private readonly Document _document;
    private readonly PdfSaveOptions _options;
    /// <summary>A page or section break is waiting for the next block.</summary>
    private bool _breakNext;

    private WordLayout(Document document, PdfSaveOptions options)
    {
        _document = document;
        _options = options;
    }

    public static void SavePdf(Document document, Stream stream, PdfSaveOptions options)
    {
        var layout = new WordLayout(document, options);
        using var pdf = PlainPdf.Render(layout.All(), layout.Page());
        if (options.OptimizeOutput)
        {
            pdf.Options.CompressContentStreams = true;
            pdf.Options.FlateEncodeMode = PdfSharp.Pdf.PdfFlateEncodeMode.BestCompression;
        }
        // Only PdfA1a is passed on as a conformance level. Other PdfCompliance values, such as
        // PdfA1b or PdfA2u, get none here, while Aspose.Words writes each as its PDF/A level.
        PlainPdf.Save(pdf, stream, options.Compliance == PdfCompliance.PdfA1a ? "A" : null);
    }

    /// <summary>
    /// Only the paragraphs' text and line breaks go into a minimal package. Formatting, styles and
    /// images are dropped, and tables are reduced to their cells' paragraphs. Aspose.Words keeps
    /// all of these in an ODT.
    /// </summary>
    public static void SaveOdt(Document document, Stream stream)
    {
        XNamespace office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0", text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
        var body = new XElement(office + "text");
        foreach (var paragraph in Texts(document))
            body.Add(new XElement(text + "p", paragraph.Split('\n').SelectMany((line, i) => i == 0 ? [line] : new object[] { new XElement(text + "line-break"), line })));
        var content = new XElement(office + "document-content", new XAttribute(XNamespace.Xmlns + "office", office),
            new XAttribute(XNamespace.Xmlns + "text", text), new XAttribute(office + "version", "1.2"), new XElement(office + "body", body));
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            void Add(string name, string value, CompressionLevel level)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name, level).Open(), new UTF8Encoding(false));
                writer.Write(value);
            }
            Add("mimetype", "application/vnd.oasis.opendocument.text", CompressionLevel.NoCompression);
            Add("META-INF/manifest.xml", "<manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.2\">" +
                "<manifest:file-entry manifest:full-path=\"/\" manifest:media-type=\"application/vnd.oasis.opendocument.text\"/>" +
                "<manifest:file-entry manifest:full-path=\"content.xml\" manifest:media-type=\"text/xml\"/></manifest:manifest>", CompressionLevel.Optimal);
            Add("content.xml", content.ToString(), CompressionLevel.Optimal);
        }
        zip.Position = 0;
        zip.CopyTo(stream);
    }

    /// <summary>ASCII RTF: each paragraph's text, anything beyond ASCII as \uN.</summary>
    public static void SaveRtf(Document document, Stream stream)
    {
        // Every paragraph is set in Times New Roman at 12 points with no other formatting. There
        // are no tables or pictures. Aspose.Words keeps the document's formatting when it saves
        // RTF.
        var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}\f0\fs24" + "\n");
        foreach (var paragraph in Texts(document))
        {
            rtf.Append(@"\pard ");
            foreach (var c in paragraph)
                rtf.Append(c switch
                {
                    '\\' or '{' or '}' => "\\" + c,
                    '\n' => @"\line ",
                    > (char)127 => $@"\u{(short)c}?",
                    _ => c.ToString()
                });
            rtf.Append("\\par\n");
        }
        rtf.Append('}');
        var bytes = Encoding.ASCII.GetBytes(rtf.ToString());
        stream.Write(bytes);
    }

    /// <summary>The text of every paragraph, table cells' paragraphs one after another; control characters left out.</summary>
    private static IEnumerable<string> Texts(Document document)
    {
        static IEnumerable<TextBlock> Flat(IEnumerable<TextBlock> blocks) =>
            blocks.SelectMany(b => b.Cells == null ? [b] : b.Cells.SelectMany(c => Flat(c.Blocks)));
        return Flat(new WordLayout(document, new PdfSaveOptions()).All()).Where(b => b.Image == null)
            .Select(b => new string(string.Concat(b.Runs.Select(r => r.Text)).Where(c => c >= ' ' || c == '\n').ToArray()));
    }

    /// <summary>The width between the margins of the last section, in twips.</summary>
    internal static int TextWidthTwips(Document document)
    {
        var page = new WordLayout(document, null).Page();
        return (int)((page.Width - page.Left - page.Right) * 20);
    }

    private PageLayout Page()
    {
        var section = _document.Body.GetFirstChild<W.SectionProperties>() ?? _document.Body.Descendants<W.SectionProperties>().LastOrDefault();
        var size = section?.GetFirstChild<W.PageSize>();
        var margin = section?.GetFirstChild<W.PageMargin>();
        return new PageLayout
        {
            Width = (size?.Width?.Value ?? 11906) / 20.0,
            Height = (size?.Height?.Value ?? 16838) / 20.0,
            Left = (margin?.Left?.Value ?? 1134) / 20.0,
            Right = (margin?.Right?.Value ?? 1134) / 20.0,
            Top = Math.Abs(margin?.Top?.Value ?? 1134) / 20.0,
            Bottom = Math.Abs(margin?.Bottom?.Value ?? 1134) / 20.0
        };
    }

    /// <summary>The first section's header, the body, then its footer.</summary>
    private List<TextBlock> All()
    {
        // The first section's header and footer are laid out once, as blocks before and after the
        // body. They do not repeat on each page, as Aspose.Words renders them, and later sections'
        // headers are not used.
        var first = _document.Body.Descendants<W.SectionProperties>().FirstOrDefault();
        var blocks = HeaderFooter(first?.Elements<W.HeaderReference>());
        blocks.AddRange(Blocks(_document.Body.ChildElements, false));
        blocks.AddRange(HeaderFooter(first?.Elements<W.FooterReference>()));
        return blocks;
    }

    private List<TextBlock> HeaderFooter(IEnumerable<W.HeaderFooterReferenceType> references)
    {
        var all = references?.ToList() ?? [];
        var wanted = all.FirstOrDefault()?.Parent?.GetFirstChild<W.TitlePage>() is { } title && title.Val?.Value != false ? "first" : "default";
        var reference = all.FirstOrDefault(r => (r.Type?.InnerText ?? "default") == wanted) ?? all.FirstOrDefault(r => (r.Type?.InnerText ?? "default") == "default");
        return reference?.Id?.Value is { } id && _document.Main.TryGetPartById(id, out var part)
            ? Blocks(part.RootElement!.ChildElements, false)
            : [];
    }

    private bool TakeBreak()
    {
        var taken = _breakNext;
        _breakNext = false;
        return taken;
    }

    private List<TextBlock> Blocks(IEnumerable<OpenXmlElement> elements, bool inCell)
    {
        var blocks = new List<TextBlock>();
        foreach (var element in elements)
        {
            switch (element)
            {
                case W.Paragraph paragraph:
                    blocks.AddRange(Paragraph(paragraph, inCell));
                    break;
                // A nested table is flattened into its cells' blocks one after another.
                // Aspose.Words renders nested tables as tables inside the cell.
                case W.Table table when inCell:
                    blocks.AddRange(table.Elements<W.TableRow>().SelectMany(r => r.Elements<W.TableCell>()).SelectMany(c => Blocks(c.ChildElements, true)));
                    break;
                case W.Table table:
                    blocks.AddRange(table.Elements<W.TableRow>().Select(Row));
                    break;
                case W.SdtBlock sdt:
                    blocks.AddRange(Blocks(sdt.SdtContentBlock?.ChildElements ?? [], inCell));
                    break;
            }
        }
        return blocks;
    }

    /// <summary>
    /// A row of cells side by side. Widths are the cells' preferred widths; cells without one (or of 0) share what is
    /// left; the whole is scaled to the text width.
    /// </summary>
    private TextBlock Row(W.TableRow row)
    {
        var cells = row.Elements<W.TableCell>().ToList();
        var textWidth = TextWidthTwips(_document);
        var wanted = cells.Select(c => c.TableCellProperties?.TableCellWidth is { } w && double.TryParse(w.Width?.Value?.TrimEnd('%'),
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)
            ? w.Type?.InnerText switch { "pct" => w.Width.Value.EndsWith('%') ? v : v / 50, "dxa" => v * 100 / textWidth, _ => 0 }
            : 0).ToList();
        var autos = wanted.Count(w => w <= 0);
        var share = autos == 0 ? 0 : Math.Max((100 - wanted.Where(w => w > 0).Sum()) / autos, 50.0 / Math.Max(1, cells.Count));
        var total = wanted.Select(w => w > 0 ? w : share).Sum();
        var available = textWidth / 20.0;
        var widths = wanted.Select(w => (w > 0 ? w : share) / total * available).ToArray();
        var contents = cells.Select(c => Blocks(c.ChildElements, true)).ToList();
        // A cell too narrow for its longest word is widened at the expense of the cells with room to spare.
        var least = contents.Select(blocks => blocks.SelectMany(b => b.Image != null ? [b.ImageWidth] : b.Runs.SelectMany(r =>
            (r.Text ?? "").Split(' ', '\n').Select(word => Measure.MeasureString(word, PlainPdf.Font(r)).Width))).DefaultIfEmpty(0).Max() + 5).ToArray();
        var need = widths.Select((w, i) => Math.Max(0, least[i] - w)).Sum();
        var spare = widths.Select((w, i) => Math.Max(0, w - least[i])).Sum();
        if (need > 0 && spare >= need)
            for (var i = 0; i < widths.Length; i++)
                widths[i] = widths[i] < least[i] ? least[i] : widths[i] - (widths[i] - least[i]) * need / spare;
        return new TextBlock
        {
            PageBreakBefore = TakeBreak(),
            MinHeight = (row.TableRowProperties?.GetFirstChild<W.TableRowHeight>()?.Val?.Value ?? 0) / 20.0,
            Cells = contents.Select((blocks, i) => (widths[i] / available, blocks)).ToList()
        };
    }

    private PdfSharp.Drawing.XGraphics _measure;

    private PdfSharp.Drawing.XGraphics Measure => _measure ??= PdfSharp.Drawing.XGraphics.CreateMeasureContext(
        new PdfSharp.Drawing.XSize(1000, 1000), PdfSharp.Drawing.XGraphicsUnit.Point, PdfSharp.Drawing.XPageDirection.Downwards);

    /// <summary>The paragraph's own property, else its style's (and their base styles').</summary>
    private T ParagraphValue<T>(W.Paragraph paragraph) where T : OpenXmlElement
    {
        if (paragraph.ParagraphProperties?.GetFirstChild<T>() is { } own)
            return own;
        var id = _document.ParagraphStyleId(paragraph);
        for (var depth = 0; depth < 10 && _document.FindStyle(id) is { } style; depth++)
        {
            if (style.StyleParagraphProperties?.GetFirstChild<T>() is { } value)
                return value;
            id = style.BasedOn?.Val?.Value;
        }
        return null;
    }

    /// <summary>A paragraph's runs as text blocks; each picture in it becomes a block of its own.</summary>
    private List<TextBlock> Paragraph(W.Paragraph paragraph, bool inCell)
    {
        var result = new List<TextBlock>();
        var alignment = ParagraphValue<W.Justification>(paragraph)?.Val?.InnerText switch { "center" => 1, "right" or "end" => 2, _ => 0 };
        var indent = ParagraphValue<W.Indentation>(paragraph) is { } ind && int.TryParse(ind.Left?.Value ?? ind.Start?.Value, out var twips) ? twips / 20.0 : 0;
        if (!inCell && ParagraphValue<W.PageBreakBefore>(paragraph) is { } before && before.Val?.Value != false)
            _breakNext = true;
        var block = new TextBlock { Alignment = alignment, LeftIndent = indent };
        void Emit(TextBlock b)
        {
            b.PageBreakBefore = !inCell && TakeBreak();
            result.Add(b);
        }
        foreach (var run in paragraph.Descendants<W.Run>().Where(r => !r.Ancestors<W.Run>().Any() && !r.Ancestors<W.DeletedRun>().Any()))
        {
            var font = new Font(_document, _ => run.RunProperties, () => run);
            var hidden = font.Hidden;
            var caps = false;
            TextRun piece = null;
            foreach (var child in run.ChildElements)
            {
                string text = null;
                switch (child)
                {
                    case W.Text t:
                        text = t.Text;
                        break;
                    case W.TabChar:
                        // A tab becomes four spaces, so tab stops and their alignment are not
                        // honoured, unlike in Aspose.Words rendering.
                        text = "    ";
                        break;
                    case W.Break { Type.InnerText: "page" }:
                        if (block.Runs.Count > 0)
                            Emit(block);
                        block = new TextBlock { Alignment = alignment, LeftIndent = indent };
                        piece = null;
                        _breakNext = !inCell;
                        continue;
                    case W.Break or W.CarriageReturn:
                        text = "\n";
                        break;
                    case W.NoBreakHyphen:
                        text = "-";
                        break;
                    // Pictures are read only from w:drawing, and each becomes a block on its own
                    // line. This puts floating or wrapped pictures into the text flow, and VML
                    // pictures are not drawn. Aspose.Words positions and renders both kinds.
                    case W.Drawing:
                        foreach (var image in Images(child))
                        {
                            if (block.Runs.Count > 0)
                                Emit(block);
                            block = new TextBlock { Alignment = alignment, LeftIndent = indent };
                            piece = null;
                            image.Alignment = alignment;
                            image.LeftIndent = indent;
                            Emit(image);
                        }
                        continue;
                }
                if (text == null || hidden)
                    continue;
                if (piece == null)
                {
                    block.Runs.Add(piece = new TextRun
                    {
                        Size = font.Size, Bold = font.Bold, Italic = font.Italic,
                        Color = font.Color.IsEmpty ? font.AutoColor : font.Color
                    });
                    caps = font.AllCaps;
                }
                piece.Text += caps ? text.ToUpperInvariant() : text;
            }
        }
        if (block.Runs.Count > 0 || result.Count == 0)
        {
            if (block.Runs.Count == 0)
                block.Runs.Add(new TextRun { Size = new Paragraph(_document, paragraph).ParagraphBreakFont.Size });
            Emit(block);
        }
        if (paragraph.ParagraphProperties?.SectionProperties is { } section && section.GetFirstChild<W.SectionType>()?.Val?.InnerText != "continuous" && !inCell)
            _breakNext = true;
        return result;
    }

    /// <summary>The pictures (DrawingML blips) of a w:drawing, at their size in the document.</summary>
    private IEnumerable<TextBlock> Images(OpenXmlElement holder)
    {
        var part = DocumentBuilder.PartOf(holder);
        var extent = holder.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().FirstOrDefault();
        foreach (var id in holder.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Select(b => b.Embed?.Value))
        {
            if (id == null || part == null || !part.TryGetPartById(id, out var imagePart))
                continue;
            using var stream = imagePart.GetStream();
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            var data = copy.ToArray();
            double width = (extent?.Cx?.Value ?? 0) / 12700.0, height = (extent?.Cy?.Value ?? 0) / 12700.0;
            if (width <= 0 || height <= 0)
            {
                var info = SkiaSharp.SKBitmap.DecodeBounds(data);
                (width, height) = (info.Width * 0.75, info.Height * 0.75);
            }
            yield return new TextBlock { Image = Compress(data), ImageWidth = width, ImageHeight = height };
        }
    }

    /// <summary>JPEG compression (or a JPEG quality for JPEG images) re-encodes the image as JPEG at that quality, on white.</summary>
    private byte[] Compress(byte[] data)
    {
        var jpeg = data is [0xFF, 0xD8, ..];
        if (_options.ImageCompression != PdfImageCompression.Jpeg && !(jpeg && _options.JpegQuality > 0))
            return data;
        using var bitmap = SkiaSharp.SKBitmap.Decode(data);
        if (bitmap == null)
            return data;
        using var surface = SkiaSharp.SKSurface.Create(new SkiaSharp.SKImageInfo(bitmap.Width, bitmap.Height));
        surface.Canvas.Clear(SkiaSharp.SKColors.White);
        surface.Canvas.DrawBitmap(bitmap, 0, 0);
        using var image = surface.Snapshot();
        using var encoded = image.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, _options.JpegQuality > 0 ? Math.Clamp(_options.JpegQuality, 1, 100) : 90);
        return encoded.ToArray();
    }
}
