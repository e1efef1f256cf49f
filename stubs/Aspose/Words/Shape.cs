// Stand-in for the commercial Aspose.Words library: pictures (w:drawing) inserted by the document builder.
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Drawing;

/// <summary>A picture (w:drawing) with its image in an image part of the part it sits in.</summary>
public class Shape
{
    private string _relationship;
    private long _width, _height;
    private int _id;

    internal W.Drawing Drawing;

    private Shape() { }

    /// <summary>Inline keeps the picture in the line; None floats it over the text, Square lets the text wrap around it.</summary>
    public WrapType WrapType
    {
        // Set-only in this stub, unlike Aspose.Words, whose Shape.WrapType can also be read; each
        // set builds a new drawing, puts it where the old one was and removes the old one.
        set
        {
            var drawing = Build(value);
            Drawing.InsertAfterSelf(drawing);
            Drawing.Remove();
            Drawing = drawing;
        }
    }

    /// <summary>Adds the image (PNG, JPEG, GIF, BMP or TIFF as is, anything else SkiaSharp decodes as PNG) and makes the drawing.</summary>
    internal static Shape Create(Document document, OpenXmlPart part, byte[] data, double width, double height)
    {
        var type = data switch
        {
            [0x89, 0x50, ..] => ImagePartType.Png,
            [0xFF, 0xD8, ..] => ImagePartType.Jpeg,
            [0x47, 0x49, ..] => ImagePartType.Gif,
            [0x42, 0x4D, ..] => ImagePartType.Bmp,
            [0x49, 0x49, ..] or [0x4D, 0x4D, ..] => ImagePartType.Tiff,
            _ => (PartTypeInfo?)null
        };
        if (type == null)
        {
            using var bitmap = SkiaSharp.SKBitmap.Decode(data) ?? throw new InvalidDataException("The image format is not known.");
            data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
            type = ImagePartType.Png;
        }
        if (width <= 0 || height <= 0)
        {
            var info = SkiaSharp.SKBitmap.DecodeBounds(data);
            width = info.Width * 72.0 / 96;
            height = info.Height * 72.0 / 96;
        }
        part ??= document.Main;
        var image = part switch
        {
            HeaderPart h => h.AddImagePart(type.Value),
            FooterPart f => f.AddImagePart(type.Value),
            _ => document.Main.AddImagePart(type.Value)
        };
        using (var stream = new MemoryStream(data))
            image.FeedData(stream);
        var shape = new Shape
        {
            _relationship = (part is HeaderPart or FooterPart ? part : document.Main).GetIdOfPart(image),
            _width = (long)Math.Round(width * 12700),
            _height = (long)Math.Round(height * 12700),
            _id = document.NewId()
        };
        shape.Drawing = shape.Build(0);
        return shape;
    }

    private W.Drawing Build(WrapType wrap)
    {
        const string ns = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" " +
                          "xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" " +
                          "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" " +
                          "xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" " +
                          "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
        var extent = $"<wp:extent cx=\"{_width}\" cy=\"{_height}\"/>";
        var frame = $"<wp:docPr id=\"{_id}\" name=\"Picture {_id}\"/>" +
                    "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic>" +
                    $"<pic:nvPicPr><pic:cNvPr id=\"{_id}\" name=\"Picture {_id}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                    $"<pic:blipFill><a:blip r:embed=\"{_relationship}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                    $"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{_width}\" cy=\"{_height}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
                    "</pic:pic></a:graphicData></a:graphic>";
        // Every wrap other than the value 0 and Square is written as wrapNone here, whereas
        // Aspose.Words writes its other wrap kinds, such as TopBottom or Tight, with their own
        // wrap elements.
        var body = (int)wrap == 0
            ? $"<wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\">{extent}{frame}</wp:inline>"
            : "<wp:anchor distT=\"0\" distB=\"0\" distL=\"114300\" distR=\"114300\" simplePos=\"0\" relativeHeight=\"251659264\" " +
              $"behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\"><wp:simplePos x=\"0\" y=\"0\"/>" +
              "<wp:positionH relativeFrom=\"character\"><wp:posOffset>0</wp:posOffset></wp:positionH>" +
              "<wp:positionV relativeFrom=\"line\"><wp:posOffset>0</wp:posOffset></wp:positionV>" +
              extent + (wrap == WrapType.Square ? "<wp:wrapSquare wrapText=\"bothSides\"/>" : "<wp:wrapNone/>") + frame + "</wp:anchor>";
        return new W.Drawing($"<w:drawing {ns}>{body}</w:drawing>");
    }
}
