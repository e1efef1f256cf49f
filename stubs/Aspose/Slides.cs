// Stand-in for the commercial Aspose.Slides library: the slides' text is read with DocumentFormat.OpenXml and rendered
// plainly (StandIn.PlainPdf), one page of the slide size per slide with its shapes' paragraphs top to bottom.
using Aspose.StandIn;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Slides", licenseName);
    }
}

namespace Aspose.Slides
{
    public class Presentation : IDisposable
    {
        /// <summary>Points per EMU (English Metric Unit).</summary>
        private const double EmuPerPoint = 12700;

        private readonly List<TextBlock> _blocks = new();
        private readonly PageLayout _layout = new() { Width = 720, Height = 540, Left = 36, Top = 36, Right = 36, Bottom = 36 };

        /// <summary>Reads the whole presentation here, so the file or stream is not needed afterwards.</summary>
        public Presentation(string file)
        {
            using var document = PresentationDocument.Open(file, false);
            Read(document);
        }

        public Presentation(Stream stream)
        {
            using var document = PresentationDocument.Open(stream, false);
            Read(document);
        }

        private void Read(PresentationDocument document)
        {
            var part = document.PresentationPart ?? throw new InvalidDataException("The package holds no presentation.");
            var size = part.Presentation?.SlideSize;
            if (size?.Cx?.Value > 0 && size.Cy?.Value > 0)
            {
                _layout.Width = size.Cx.Value / EmuPerPoint;
                _layout.Height = size.Cy.Value / EmuPerPoint;
            }
            foreach (var id in part.Presentation?.SlideIdList?.Elements<P.SlideId>() ?? [])
            {
                var slide = (SlidePart)part.GetPartById(id.RelationshipId!);
                var first = _blocks.Count;
                foreach (var shape in slide.Slide?.Descendants<P.Shape>() ?? [])
                {
                    foreach (var paragraph in shape.TextBody?.Elements<A.Paragraph>() ?? [])
                    {
                        var block = new TextBlock();
                        foreach (var child in paragraph.ChildElements)
                        {
                            var run = child switch
                            {
                                A.Run r => Run(r.Text?.Text, r.RunProperties),
                                A.Field f => Run(f.Text?.Text, f.RunProperties),
                                A.Break b => Run("\n", b.RunProperties),
                                _ => null
                            };
                            if (run != null)
                                block.Runs.Add(run);
                        }
                        _blocks.Add(block);
                    }
                }
                if (_blocks.Count == first)
                    _blocks.Add(new TextBlock());
                _blocks[first].PageBreakBefore = true;
            }
        }

        /// <summary>A run with its own size (a:rPr sz, hundredths of a point; 18 where the slide does not say), bold and italic.</summary>
        private static TextRun Run(string text, A.TextCharacterPropertiesType properties) => new()
        {
            Text = text ?? "",
            Size = properties?.FontSize?.Value / 100.0 ?? 18,
            Bold = properties?.Bold?.Value == true,
            Italic = properties?.Italic?.Value == true,
        };

        public void Save(string fname, Aspose.Slides.Export.SaveFormat format, Aspose.Slides.Export.PdfOptions options)
        {
            using var stream = File.Create(fname);
            Save(stream, format, options);
        }

        /// <summary>
        /// Writes the PDF (the only format), marked PDF/A-1a when options ask for it. JpegQuality has nothing to act on:
        /// the plain renderer draws the slides' text, not their pictures.
        /// </summary>
        public void Save(Stream stream, Aspose.Slides.Export.SaveFormat format, Aspose.Slides.Export.PdfOptions options) =>
            PlainPdf.Save(_blocks, stream, _layout, options?.PdfA == true ? "A" : null);

        /// <summary>Lets go of the slides' text read at load.</summary>
        public void Dispose() => _blocks.Clear();
    }
}

namespace Aspose.Slides.Export
{
    public class PdfOptions
    {
        public PdfOptions() { }

        internal bool PdfA;

        public byte JpegQuality { internal get; set; }
        public PdfCompliance Compliance { set => PdfA = value == PdfCompliance.PdfA1a; }
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Pdf,
    }
}

namespace Aspose.Slides.Export
{
    public enum PdfCompliance
    {
        PdfA1a,
    }
}
