/*
 * Builds Word inputs with the OpenXML SDK. R, Mark and P compose runs, bookmarks and paragraphs.
 * Docx wraps blocks into an A4 document with default styles, and Template uses them to lay out the
 * letter with the bookmarks that the task fills. Passport writes the XML the task reads, and Png
 * writes a one-colour image. Mark draws on the static _id counter, so bookmark ids keep growing
 * across every document built in the process.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SkiaSharp;

namespace Briraria.Platform.Converter.Tests;

/// <summary>Word inputs written with OpenXml: a letter template with the task's bookmarks, its passport, a stamp image.</summary>
public static class WordInputs
{
    /// <summary>
    /// Sizes are in half-points, so the default 24 is 12 pt. Bold and italic elements are added
    /// only when asked for, and the nulls are filtered out.
    /// </summary>
    public static Run R(string text, int halfPoints = 24, bool bold = false, bool italic = false) =>
        new(new RunProperties(new OpenXmlElement[] { bold ? new Bold() : null, italic ? new Italic() : null, new FontSize { Val = halfPoints.ToString() } }
                .Where(e => e != null)),
            new Text(text) { Space = SpaceProcessingModeValues.Preserve });

    /// <summary>
    /// Shared by every Mark call in the process, so a BookmarkStart and its BookmarkEnd get a
    /// matching id that no earlier bookmark used.
    /// </summary>
    private static int _id;

    /// <summary>A bookmark around the run (an empty one without).</summary>
    public static OpenXmlElement[] Mark(string name, Run content = null)
    {
        var id = (++_id).ToString();
        // Without content the null is dropped, leaving a start directly followed by its end, which
        // marks only a position.
        return new OpenXmlElement[] { new BookmarkStart { Name = name, Id = id }, content, new BookmarkEnd { Id = id } }.Where(e => e != null).ToArray();
    }

    public static Paragraph P(params object[] content) =>
        new(content.SelectMany(c => c as OpenXmlElement[] ?? [(OpenXmlElement)c]));

    /// <summary>A DOCX of the body's blocks on A4, Times New Roman 12 pt by default, revision tracking on when asked.</summary>
    public static string Docx(string path, bool trackRevisions, params OpenXmlElement[] blocks)
    {
        using var package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
        var main = package.AddMainDocumentPart();
        // The section properties go last in the body, after the blocks. 11906 by 16838 twips is
        // 595.3 by 841.9 pt, which is A4, and each 1134 twip margin is 56.7 pt.
        main.Document = new Document(new Body(blocks.Append(new SectionProperties(new PageSize { Width = 11906, Height = 16838 },
            new PageMargin { Top = 1134, Bottom = 1134, Left = 1134, Right = 1134 }))));
        // The document defaults give Times New Roman at 24 half-points, 12 pt, to runs with no
        // size of their own.
        main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(new DocDefaults(new RunPropertiesDefault(new RunPropertiesBaseStyle(
            new RunFonts { Ascii = "Times New Roman", HighAnsi = "Times New Roman" }, new FontSize { Val = "24" }))));
        if (trackRevisions)
            main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new TrackRevisions());
        return path;
    }

    /// <summary>The letter template: one slot for a signer and an addressee, the lists for the rest, the markers.</summary>
    public static string Template(string path, string signerList = "LISTSIGNERSSTAMPS") => Docx(path, true,
        P(R("Исх. "), Mark("REFNUMDATE", R("[REFNUMDATE]"))),
        P(Mark("REGNUMSTAMP", R("[номер]", 28)), R(" от "), Mark("REGDATESTAMP", R("[дата]", 22))),
        P(Mark("ADDRORG1", R("[адресат]"))),
        P(Mark("LISTADDR", R("[адресаты]", 26, italic: true))),
        P(Mark("ANNOTATION", R("[аннотация]"))),
        P(R("Текст письма.")),
        P(Mark("SIGNERPOST1", R("[должность]")), R(" "), Mark("SIGNERNAME1", R("[ФИО]"))),
        P(Mark("SIGNERSTAMP1"), Mark("SIGDT1", R("[дата подписи]", 18))),
        P(Mark(signerList, R("[подписанты]", bold: true))),
        P(Mark("EXECUTOR", R("[исполнитель]", 20))),
        P(Mark("STAMPCORNER")),
        P(Mark("MYMARK", R("[метка]"))));

    /// <summary>A passport with three signers and two addressees (more than the template's one slot each).</summary>
    public static string Passport(string path)
    {
        // In this raw string literal, the indentation up to the closing quotes is removed, so the
        // XML declaration starts the file.
        File.WriteAllText(path, """
            <?xml version="1.0" encoding="utf-8"?>
            <PASSPORT>
              <CustomProperties><CustomProperty Name="DocKind" Value="Письмо" /></CustomProperties>
              <EXECUTOR><EXECUTORNAME>Петров П.П.</EXECUTORNAME><EXECUTORPHONE>+7 495 123-45-67</EXECUTORPHONE></EXECUTOR>
              <ANNOTATION>О поставке оборудования</ANNOTATION>
              <REFNUMDATE>2-2301/1679 от 15.12.2015</REFNUMDATE>
              <SIGNERLIST>
                <SignerInfo><SIGNERDUE>1</SIGNERDUE><SIGNERPOST>Директор</SIGNERPOST><SIGNERNAME>Иванов И.И.</SIGNERNAME></SignerInfo>
                <SignerInfo><SIGNERDUE>2</SIGNERDUE><SIGNERPOST>Главный инженер</SIGNERPOST><SIGNERNAME>Сидоров С.С.</SIGNERNAME></SignerInfo>
                <SignerInfo><SIGNERDUE>3</SIGNERDUE><SIGNERPOST>Главный бухгалтер</SIGNERPOST><SIGNERNAME>Кузнецова А.А.</SIGNERNAME></SignerInfo>
              </SIGNERLIST>
              <ADDRLIST>
                <AddrInfo><ADDRKIND>ORGANIZ</ADDRKIND><ADDRORG>ООО «Ромашка»</ADDRORG></AddrInfo>
                <AddrInfo><ADDRKIND>CITIZEN</ADDRKIND><ADDRNAME>Смирнову В.В.</ADDRNAME><ADDRADRESS>г. Москва, ул. Ленина, 1</ADDRADRESS></AddrInfo>
              </ADDRLIST>
              <OTHERBOOKMARKLIST><OtherBookmark><BOOKMARK_NAME>MYMARK</BOOKMARK_NAME><BOOKMARK_TEXT>Особая отметка</BOOKMARK_TEXT></OtherBookmark></OTHERBOOKMARKLIST>
            </PASSPORT>
            """);
        return path;
    }

    /// <summary>A PNG of one colour.</summary>
    public static string Png(string path, int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        // Fills every pixel with one colour before encoding to PNG.
        bitmap.Erase(SKColors.SteelBlue);
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
