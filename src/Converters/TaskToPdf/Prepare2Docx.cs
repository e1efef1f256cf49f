/*
 * Fills a Word template from a task passport and saves it as DOCX, using Aspose.Words bookmarks as
 * the only anchors. Each public Run overload loads or receives a document and a passport, then
 * turns revision tracking off. It builds signer and addressee tables at list bookmarks, writes
 * passport values into numbered bookmarks, and replaces stamp, date and facsimile bookmarks with
 * white bracketed labels. It then places the corner stamp image, writes free-form bookmarks,
 * restores tracking and saves. BookmarkText deletes each bookmark it fills, so the order of these
 * steps decides which value wins when two steps target the same name. The returned
 * Prepare2DocxResult reports which table placeholders and stamp labels the template held.
 */
using Aspose.Words;
using Aspose.Words.Tables;
using Aspose.Words.Saving;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Aspose.Words.Drawing;
using Aspose.BarCode;
using System.Drawing;
using Path=System.IO.Path;
using SkiaSharp;

namespace Briraria.Platform.Converter.Converters.TaskToPdf
{
    /// <summary>
    /// All members are static and keep no state between calls; everything flows through the
    /// Document argument.
    /// </summary>
    public static class Prepare2Docx
    {
        /// <summary>
        /// Keeps removal of unused numbered bookmarks on; with a null cornerStamp no corner image
        /// is placed and SIGNERPOST1 is not blanked.
        /// </summary>
        public static Prepare2DocxResult Run(Stream doc, TaskPassport passport, Stream output, Stream cornerStamp = null)
        {
            return Run(doc, passport, output, true, cornerStamp);
        }

        /// <summary>
        /// Stream pipeline for a passport already in memory; the steps run in a fixed order,
        /// explained at the calls below.
        /// </summary>
        public static Prepare2DocxResult Run(Stream doc, TaskPassport passport, Stream output, bool removeUnusedBookmarks, Stream cornerStamp = null)
        {
            // The license is applied on every call, before the template is opened.
            SetAsposeLicense.WordsLicense();

            Document document = new Document(doc);

            // The initial value is overwritten by TracksOnOff with the document's own setting; the
            // same variable must reach the closing TracksOnOff call.
            bool trackRevisions = true;
            // Tracking is switched off so the edits below go into the text directly instead of
            // being recorded as revisions.
            TracksOnOff(document, true, ref trackRevisions);

            // The date table runs before the plain signer table because it creates SIGNERSTAMP{n}
            // bookmarks up to the signer count. If the template has both list bookmarks,
            // CreateSignerTable then finds its last number already reached and adds no rows.
            bool signersDateStamp = CreateSignerDateTable(document, passport);
            bool signers = CreateSignerTable(document, passport);
            // Unlike the signer tables, the presence of the address table is not reported in the
            // result.
            CreateAddrTable(document, passport);
            // Must precede FillBookmarks: it may write a single space into SIGNERPOST1 and remove
            // that bookmark, so the first signer's post is then not written there.
            FirstSignerPost(document, cornerStamp, passport);

            // A null task folder means SIGNER_FACSIMILE images are never inserted by the stream
            // overloads.
            FillBookmarks(document, passport, null);
            // Clearing surplus numbered bookmarks before SetMarks stops SIGNERSTAMP{n} and
            // facsimile bookmarks beyond the signer count from turning into labels.
            if (removeUnusedBookmarks)
                RemoveUnusedBookmarks(document, passport);

            // Runs after the tables are built, so the SIGNERSTAMP{n} and SIGNERDATE{n} bookmarks
            // those tables create also receive labels.
            SetMarks(document, out bool regNumStamp, out bool regDateStamp, out bool regNumDateStamp, out bool facsimileSign);
            StampCorner(document, cornerStamp);
            // Last of the fills, so it only reaches bookmarks that no earlier step consumed.
            SetOtherMarks(document, passport);

            // Restores whatever TrackRevisions value the document had when it was loaded.
            TracksOnOff(document, false, ref trackRevisions);

            Save(document, output);

            return new Prepare2DocxResult(signers, signersDateStamp, regNumStamp, regDateStamp, regNumDateStamp, facsimileSign);
        }

        /// <summary>
        /// Same pipeline, but the passport is read from XML; removal of unused bookmarks stays on.
        /// </summary>
        public static Prepare2DocxResult Run(Stream doc, Stream xml, Stream output, Stream cornerStamp = null)
        {
            return Run(doc, xml, output, true, cornerStamp);
        }

        public static Prepare2DocxResult Run(Stream doc, Stream xml, Stream output, bool removeUnusedBookmarks, Stream cornerStamp = null)
        {
            SetAsposeLicense.WordsLicense();
            Document document = new Document(doc);

            TaskPassport passport;
            bool trackRevisions = true;
            // A null or zero-length XML stream gives a default-constructed TaskPassport instead of
            // reading one.
            if (xml != null && xml.Length > 0)
                passport = PassportHelper.ReadXml(xml);
            else
                passport = new TaskPassport();

            TracksOnOff(document, true, ref trackRevisions);

            bool signersDateStamp = CreateSignerDateTable(document, passport);
            bool signers = CreateSignerTable(document, passport);
            CreateAddrTable(document, passport);
            FirstSignerPost(document, cornerStamp, passport);
            FillBookmarks(document, passport, null);
            if (removeUnusedBookmarks)
                RemoveUnusedBookmarks(document, passport);

            SetMarks(document, out bool regNumStamp, out bool regDateStamp, out bool regNumDateStamp, out bool facsimileSign);
            StampCorner(document, cornerStamp);
            SetOtherMarks(document, passport);

            TracksOnOff(document, false, ref trackRevisions);

            Save(document, output);

            return new Prepare2DocxResult(signers, signersDateStamp, regNumStamp, regDateStamp, regNumDateStamp, facsimileSign);
        }

        /// <summary>
        /// Keeps removal of unused bookmarks on.
        /// </summary>
        public static Prepare2DocxResult Run(Document document, string inputXmlPath, Stream output, PdfSaveOptions opt)
        {
            return Run(document, inputXmlPath, output, opt, true);
        }

        public static Prepare2DocxResult Run(Document document, string inputXmlPath, Stream output, PdfSaveOptions opt, bool removeUnusedBookmarks)
        {
            // Stays empty when no XML path is given; File.Exists is false for an empty path, so no
            // corner stamp is placed and SIGNERPOST1 is not blanked.
            var cornerStampPath = "";

            TaskPassport passport;
            bool trackRevisions = true;
            if (!string.IsNullOrEmpty(inputXmlPath))
            {
                passport = PassportHelper.ReadXml(inputXmlPath);
                // The corner stamp is looked for as stamp_corner.png next to the passport XML,
                // e.g. a passport at tasks/7/passport.xml gives tasks/7/stamp_corner.png.
                cornerStampPath = Path.Combine(Path.GetDirectoryName(inputXmlPath), "stamp_corner.png");
            }
            else passport = new TaskPassport();

            TracksOnOff(document, true, ref trackRevisions);

            bool signersDateStamp = CreateSignerDateTable(document, passport);
            bool signers = CreateSignerTable(document, passport);
            CreateAddrTable(document, passport);
            FirstSignerPost(document, cornerStampPath, passport);
            // The XML's folder is the base for the facsimile file names in the passport; with a
            // null inputXmlPath the folder is null and facsimiles are skipped.
            FillBookmarks(document, passport, Path.GetDirectoryName(inputXmlPath));
            if (removeUnusedBookmarks)
                RemoveUnusedBookmarks(document, passport);

            SetMarks(document, out bool regNumStamp, out bool regDateStamp, out bool regNumDateStamp, out bool facsimileSign);
            StampCorner(document, cornerStampPath);
            SetOtherMarks(document, passport);

            TracksOnOff(document, false, ref trackRevisions);
            Save(document, output);
            return new Prepare2DocxResult(signers, signersDateStamp, regNumStamp, regDateStamp, regNumDateStamp, facsimileSign);
        }

        /// <summary>
        /// Writes the result to a file path instead of a stream; removal of unused bookmarks stays
        /// on.
        /// </summary>
        public static Prepare2DocxResult Run(Document document, string inputXmlPath, string outputDocxPath, PdfSaveOptions opt)
        {
            return Run(document, inputXmlPath, outputDocxPath, opt, true);
        }

        public static Prepare2DocxResult Run(Document document, string inputXmlPath, string outputDocxPath, PdfSaveOptions opt, bool removeUnusedBookmarks)
        {
            var cornerStampPath = "";

            TaskPassport passport;
            bool trackRevisions = true;
            if (!string.IsNullOrEmpty(inputXmlPath))
            {
                passport = PassportHelper.ReadXml(inputXmlPath);
                cornerStampPath = Path.Combine(Path.GetDirectoryName(inputXmlPath), "stamp_corner.png");
            }
            else passport = new TaskPassport();

            TracksOnOff(document, true, ref trackRevisions);

            bool signersDateStamp = CreateSignerDateTable(document, passport);
            bool signers = CreateSignerTable(document, passport);
            CreateAddrTable(document, passport);
            FirstSignerPost(document, cornerStampPath, passport);
            FillBookmarks(document, passport, Path.GetDirectoryName(inputXmlPath));
            if (removeUnusedBookmarks)
                RemoveUnusedBookmarks(document, passport);

            SetMarks(document, out bool regNumStamp, out bool regDateStamp, out bool regNumDateStamp, out bool facsimileSign);
            StampCorner(document, cornerStampPath);
            SetOtherMarks(document, passport);

            TracksOnOff(document, false, ref trackRevisions);

            if (!string.IsNullOrEmpty(outputDocxPath)) //  null - не отдавать результирущий файл (для тестов)
                Save(document, outputDocxPath, opt);

            return new Prepare2DocxResult(signers, signersDateStamp, regNumStamp, regDateStamp, regNumDateStamp, facsimileSign);
        }

        /// <summary>
        /// File-based variant: the space goes into SIGNERPOST1 only when SIGNERPOST1 and
        /// STAMPCORNER both exist, the stamp file exists and the first signer's HASHTAG_POST equals
        /// "1".
        /// </summary>
        private static void FirstSignerPost(Document document, string stampCornerPng, TaskPassport passport)
        {
            string SIGNERPOST1 = "SIGNERPOST1";
            string STAMPCORNER = "STAMPCORNER";
            //если есть такие закладки и файл штампа СЭД - ставим 3-й интервал для первой строки подписанта
            var bookmark = document.Range.Bookmarks.FirstOrDefault(x => x.Name == SIGNERPOST1);
            if (bookmark != null)
            {
                var bookmarkStampCorner = document.Range.Bookmarks.FirstOrDefault(x => x.Name == STAMPCORNER);
                if (bookmarkStampCorner != null)
                {
                    if (File.Exists(stampCornerPng))
                    {
                        // A null or empty SIGNERLIST gives a null signerInfo, and the comparison
                        // below is then false.
                        var signerInfo = passport.SIGNERLIST?.FirstOrDefault();
                        if (signerInfo?.HASHTAG_POST == "1")
                        {   // для списка подписантов ПОДПИСАЛ задается пробел - если есть штамп СЭД - для первого подписанта
                            // делать 3-й интервал
                            BookmarkText(document, SIGNERPOST1, " ");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stream variant; here the stamp counts as present whenever the stream reference is not
        /// null.
        /// </summary>
        private static void FirstSignerPost(Document document, Stream cornerStamp, TaskPassport passport)
        {
            string SIGNERPOST1 = "SIGNERPOST1";
            string STAMPCORNER = "STAMPCORNER";
            //если есть такие закладки и файл штампа СЭД - ставим 3-й интервал для первой строки подписанта
            var bookmark = document.Range.Bookmarks.FirstOrDefault(x => x.Name == SIGNERPOST1);
            if (bookmark != null)
            {
                var bookmarkStampCorner = document.Range.Bookmarks.FirstOrDefault(x => x.Name == STAMPCORNER);
                if (bookmarkStampCorner != null)
                {
                    if (cornerStamp != null)
                    {
                        var signerInfo = passport.SIGNERLIST?.FirstOrDefault();
                        if (signerInfo?.HASHTAG_POST == "1")
                        {   // для списка подписантов ПОДПИСАЛ задается пробел - если есть штамп СЭД - для первого подписанта
                            // делать 3-й интервал
                            BookmarkText(document, SIGNERPOST1, " ");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always writes DOCX with default OOXML options, whatever format the input had.
        /// </summary>
        private static void Save(Document document, Stream output)
        {
            var saveOptions = new OoxmlSaveOptions(SaveFormat.Docx); //создаем настройки сохранения
            document.Save(output, saveOptions); //сохраняем
        }

        /// <summary>
        /// Only MemoryOptimization and a non-empty TempFolder are taken from the PDF options; the
        /// output is still DOCX.
        /// </summary>
        private static void Save(Document document, string outputDocxPath, PdfSaveOptions optPdf)
        {
            var saveOptions = new OoxmlSaveOptions(SaveFormat.Docx); //создаем настройки сохранения
            saveOptions.MemoryOptimization = optPdf.MemoryOptimization;
            if (!string.IsNullOrEmpty(optPdf.TempFolder))
                saveOptions.TempFolder = optPdf.TempFolder;

            document.Save(outputDocxPath, saveOptions); //сохраняем
        }

        /// <summary>
        /// Two-phase toggle. With atStart true it stores the document's TrackRevisions in the ref
        /// variable and turns tracking off; with false it writes the stored value back, so both
        /// calls must share one variable.
        /// </summary>
        private static void TracksOnOff(Document document, bool atStart, ref bool trackRevisions)
        {
            if (atStart)
            {
                trackRevisions = document.TrackRevisions;
                document.TrackRevisions = false;
            }
            else
                document.TrackRevisions = trackRevisions;
        }

        /// <summary>
        /// Builds a borderless table at LISTSIGNERSSTAMPS for the signers that have no numbered
        /// bookmarks in the template. It returns true whenever that bookmark exists, even when no
        /// rows are needed.
        /// </summary>
        private static bool CreateSignerTable(Document document, TaskPassport passport)
        {
            string BookmarkName = "LISTSIGNERSSTAMPS";
            if (document.Range.Bookmarks.Any(x => x.Name == BookmarkName))
            {
                var postsMarks = new string[] { "SIGNERPOST", "SIGNERNAME", "SIGNERSTAMP" };
                // Highest number on any SIGNERPOST, SIGNERNAME or SIGNERSTAMP bookmark, e.g.
                // SIGNERPOST1 and SIGNERSTAMP2 give 2; the template already covers signers 1 up to
                // that number.
                var lastMarkNum = GetLastNumBookmark(document, postsMarks);

                // Nothing to add; the LISTSIGNERSSTAMPS bookmark itself is left in place.
                if (lastMarkNum >= passport.SIGNERLIST.Count)
                    return true;

                DocumentBuilder documentBuilder = new DocumentBuilder(document);
                documentBuilder.MoveToBookmark(BookmarkName);

                // The inserted runs copy the font of the run at the bookmark. If the builder is
                // not on a Run, fontDataSaver stays null and no font is copied.
                FontDataSaver fontDataSaver = null;
                if( documentBuilder.CurrentNode != null && documentBuilder.CurrentNode.Range != null )
                {   //сохраняем формат шрифта для введения таблицы в  таком стиле
                    Run currentRun = documentBuilder.CurrentNode as Run;
                    if( currentRun != null && currentRun.Font != null )
                        fontDataSaver = new FontDataSaver(currentRun.Font);
                }

                Aspose.Words.Tables.Table table = documentBuilder.StartTable();
                // Rows start at the first signer the template lacks; MarkNumber is 1-based, hence
                // the -1 when indexing SIGNERLIST.
                int MarkNumber = lastMarkNum + 1;
                int delta = (passport.SIGNERLIST.Count - lastMarkNum);
                // i steps by 2 up to delta*2, so the body runs delta times: with 3 signers and a
                // last bookmark number of 1, delta is 2 and signers 2 and 3 get rows.
                for (int i = 2; i <= delta * 2; i += 2)
                {
                    // First row: the post goes in a left-aligned two-thirds cell and the name in a
                    // right-aligned one-third cell.
                    Cell cell1 = documentBuilder.InsertCell();
                    cell1.CellFormat.PreferredWidth = PreferredWidth.FromPercent(66.66);
                    cell1.CellFormat.VerticalAlignment = CellVerticalAlignment.Top;
                    Paragraph paragraph1 = new Paragraph(document);
                    paragraph1.ParagraphFormat.Alignment = ParagraphAlignment.Left;

                    Run run = new Run(document);
                    run.Text = passport.SIGNERLIST[MarkNumber - 1].SIGNERPOST;
                    fontDataSaver?.Apply(run.Font);
                    paragraph1.AppendChild(run);
                    cell1.AppendChild(paragraph1);
                    Cell cell2 = documentBuilder.InsertCell();
                    cell2.CellFormat.PreferredWidth = PreferredWidth.FromPercent(33.33);
                    cell2.CellFormat.VerticalAlignment = CellVerticalAlignment.Top;
                    Paragraph paragraph2 = new Paragraph(document);
                    paragraph2.ParagraphFormat.Alignment = ParagraphAlignment.Right;

                    Run run2 = new Run(document);
                    run2.Text = passport.SIGNERLIST[MarkNumber - 1].SIGNERNAME;
                    fontDataSaver?.Apply(run2.Font);
                    paragraph2.AppendChild(run2);
                    cell2.AppendChild(paragraph2);

                    documentBuilder.EndRow();
                    
                    // The second row holds the stamp place; the builder's row format is saved
                    // first so the exact 30 mm height can be undone after this row.
                    Cell cell3 = documentBuilder.InsertCell();
                    var rowHeightRule = documentBuilder.RowFormat.HeightRule;
                    var rowHeight = documentBuilder.RowFormat.Height;
                    documentBuilder.RowFormat.HeightRule = HeightRule.Exactly;
                    documentBuilder.RowFormat.Height = ConvertUtil.MillimeterToPoint(30);
                    cell3.CellFormat.PreferredWidth = PreferredWidth.FromPercent(100);
                    cell3.CellFormat.VerticalAlignment = CellVerticalAlignment.Top;
                    Paragraph paragraph3 = new Paragraph(document);
                    paragraph3.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                    paragraph3.ParagraphFormat.LeftIndent = ConvertUtil.MillimeterToPoint(38.5);

                    // Empty SIGNERSTAMP{n} bookmark, indented 38.5 mm, which SetMarks later turns
                    // into a label.
                    paragraph3.AppendChild(new BookmarkStart(document, $"SIGNERSTAMP{MarkNumber}"));
                    paragraph3.AppendChild(new BookmarkEnd(document, $"SIGNERSTAMP{MarkNumber}"));

                    cell3.AppendChild(paragraph3);
                    // A zero-width second cell follows the full-width stamp cell.
                    documentBuilder.InsertCell().CellFormat.PreferredWidth = PreferredWidth.FromPercent(0);
                    documentBuilder.EndRow();

                    // Back to the saved height, so the next signer's post/name row is not forced
                    // to 30 mm.
                    documentBuilder.RowFormat.HeightRule = rowHeightRule;
                    documentBuilder.RowFormat.Height = rowHeight;

                    MarkNumber++;
                }
                documentBuilder.EndTable();

                // Borders are cleared once the table is complete.
                table.SetBorders(LineStyle.None, 0, System.Drawing.Color.Empty);
                // Clears the placeholder's text and removes the LISTSIGNERSSTAMPS bookmark.
                BookmarkText(document, BookmarkName, string.Empty);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same scheme as CreateSignerTable, but at LISTSIGNERSSTAMPSDATES, and each signer's
        /// second row holds both a SIGNERDATE{n} and a SIGNERSTAMP{n} bookmark.
        /// </summary>
        private static bool CreateSignerDateTable(Document document, TaskPassport passport)
        {
            string BookmarkName = "LISTSIGNERSSTAMPSDATES";
            if (document.Range.Bookmarks.Any(x => x.Name == BookmarkName))
            {
                var postsMarks = new string[] { "SIGNERPOST", "SIGNERNAME", "SIGNERSTAMP" };
                var lastMarkNum = GetLastNumBookmark(document, postsMarks);

                if (lastMarkNum >= passport.SIGNERLIST.Count)
                    return true;

                DocumentBuilder documentBuilder = new DocumentBuilder(document);
                documentBuilder.MoveToBookmark(BookmarkName);

                FontDataSaver fontDataSaver = null;
                if (documentBuilder.CurrentNode != null && documentBuilder.CurrentNode.Range != null)
                {   //сохраняем формат шрифта для введения таблицы в  таком стиле
                    Run currentRun = documentBuilder.CurrentNode as Run;
                    if (currentRun != null && currentRun.Font != null)
                        fontDataSaver = new FontDataSaver(currentRun.Font);
                }

                Aspose.Words.Tables.Table table = documentBuilder.StartTable();
                int MarkNumber = lastMarkNum + 1;
                int delta = (passport.SIGNERLIST.Count - lastMarkNum);
                for (int i = 2; i <= delta * 2; i += 2)
                {
                    Cell cell1 = documentBuilder.InsertCell();
                    cell1.CellFormat.PreferredWidth = PreferredWidth.FromPercent(66.66);
                    cell1.CellFormat.VerticalAlignment = CellVerticalAlignment.Top;
                    Paragraph paragraph1 = new Paragraph(document);
                    paragraph1.ParagraphFormat.Alignment = ParagraphAlignment.Left;

                    Run run = new Run(document);
                    run.Text = passport.SIGNERLIST[MarkNumber - 1].SIGNERPOST;
                    fontDataSaver?.Apply(run.Font);
                    paragraph1.AppendChild(run);
                    cell1.AppendChild(paragraph1);

                    // In this table a zero-width spacer cell sits between the post and the name.
                    Cell cell3 = documentBuilder.InsertCell();
                    cell3.CellFormat.PreferredWidth = PreferredWidth.FromPercent(0);

                    Cell cell2 = documentBuilder.InsertCell();
                    cell2.CellFormat.PreferredWidth = PreferredWidth.FromPercent(33.33);
                    cell2.CellFormat.VerticalAlignment = CellVerticalAlignment.Top;
                    Paragraph paragraph2 = new Paragraph(document);
                    paragraph2.ParagraphFormat.Alignment = ParagraphAlignment.Right;

                    Run run2 = new Run(document);
                    run2.Text = passport.SIGNERLIST[MarkNumber - 1].SIGNERNAME;
                    fontDataSaver?.Apply(run2.Font);
                    paragraph2.AppendChild(run2);
                    cell2.AppendChild(paragraph2);

                    documentBuilder.EndRow();

                    // Stamp row: first a date cell with the same 38.5 mm indent, then a centred
                    // one-third cell for the stamp bookmark, then an empty one-third cell.
                    Cell cell = documentBuilder.InsertCell();
                    var rowHeightRule = documentBuilder.RowFormat.HeightRule;
                    var rowHeight = documentBuilder.RowFormat.Height;
                    documentBuilder.RowFormat.HeightRule = HeightRule.Exactly;
                    documentBuilder.RowFormat.Height = ConvertUtil.MillimeterToPoint(30);
                    cell.CellFormat.PreferredWidth = PreferredWidth.FromPercent(100);
                    cell.CellFormat.VerticalAlignment = CellVerticalAlignment.Top;
                    Paragraph paragraph = new Paragraph(document);
                    paragraph.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                    paragraph.ParagraphFormat.LeftIndent = ConvertUtil.MillimeterToPoint(38.5);

                    // SetMarks later finds SIGNERDATE{n}, stores its font size in SignDateKegel
                    // and writes a label in its place.
                    paragraph.AppendChild(new BookmarkStart(document, $"SIGNERDATE{MarkNumber}"));
                    paragraph.AppendChild(new BookmarkEnd(document, $"SIGNERDATE{MarkNumber}"));

                    cell.AppendChild(paragraph);

                    Cell cellMark = documentBuilder.InsertCell();
                    // The height rule is set again for the same row; the values saved above are
                    // still the ones restored after EndRow.
                    documentBuilder.RowFormat.HeightRule = HeightRule.Exactly;
                    documentBuilder.RowFormat.Height = ConvertUtil.MillimeterToPoint(30);
                    cellMark.CellFormat.PreferredWidth = PreferredWidth.FromPercent(33.3);
                    cellMark.CellFormat.VerticalAlignment = CellVerticalAlignment.Top;
                    Paragraph paragraphMark = new Paragraph(document)
                    {
                        ParagraphFormat = { Alignment = ParagraphAlignment.Center }
                    };

                    paragraphMark.AppendChild(new BookmarkStart(document, $"SIGNERSTAMP{MarkNumber}"));
                    paragraphMark.AppendChild(new BookmarkEnd(document, $"SIGNERSTAMP{MarkNumber}"));

                    cellMark.AppendChild(paragraphMark);

                    documentBuilder.InsertCell().CellFormat.PreferredWidth = PreferredWidth.FromPercent(33.3);
                    documentBuilder.EndRow();

                    documentBuilder.RowFormat.HeightRule = rowHeightRule;
                    documentBuilder.RowFormat.Height = rowHeight;

                    MarkNumber++;
                }
                documentBuilder.EndTable();

                table.SetBorders(LineStyle.None, 0, System.Drawing.Color.Empty);
                BookmarkText(document, BookmarkName, string.Empty);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one single-cell row for each addressee beyond the highest ADDR* bookmark number,
        /// joining that addressee's fields into one multi-line text.
        /// </summary>
        private static void CreateAddrTable(Document document, TaskPassport passport)
        {
            string BookmarkName = "LISTADDR";
            if (document.Range.Bookmarks.Any(x => x.Name == BookmarkName))
            {
                var addrMarks = new string[] { "ADDRORG", "ADDRSPOST", "ADDRLPOST", "ADDRNAME", "ADDRADRESS" };
                var lastMarkNum = GetLastNumBookmark(document, addrMarks);

                if (lastMarkNum >= passport.ADDRLIST.Count)
                    return;

                DocumentBuilder documentBuilder = new DocumentBuilder(document);
                documentBuilder.MoveToBookmark(BookmarkName);
                // The table style copies the builder's current font name, weight, slant and size.
                Aspose.Words.Tables.Table table = documentBuilder.StartTable();
                table.Style.Font.Name = documentBuilder.Font.Name;
                table.Style.Font.Bold = documentBuilder.Font.Bold;
                table.Style.Font.Italic = documentBuilder.Font.Italic;
                table.Style.Font.Size = documentBuilder.Font.Size;

                int delta = (passport.ADDRLIST.Count - lastMarkNum);
                int MarkNumber = lastMarkNum + 1;
                // Unlike the signer tables this loop counts by one; e.g. 4 addressees with
                // ADDRORG2 as the highest bookmark give delta 2, so addressees 3 and 4 get rows.
                for (int i = 1; i <= delta; i++)
                {
                    AddrInfo addr = passport.ADDRLIST[MarkNumber - 1];
                    string address = null;
                    // The kind decides which fields are joined and with which separators; any
                    // other kind leaves address null, and the row gets an empty cell.
                    switch (addr.ADDRKIND)
                    {
                        case "ORGANIZ":
                            // Example: ORGANIZ with ADDRORG "Org", an empty ADDRPOST, ADDRDEP
                            // "Dept" and ADDRNAME "Name" gives Org, a line break, Dept, a space,
                            // Name; blank fields add no separator.
                            Contact(ref address, addr.ADDRORG, null);
                            Contact(ref address, addr.ADDRPOST, ControlChar.LineBreak);
                            Contact(ref address, addr.ADDRDEP, ControlChar.LineBreak);
                            Contact(ref address, addr.ADDRNAME, " ");
                            Contact(ref address, addr.ADDRADRESS, ControlChar.LineBreak);
                            break;
                        case "CITIZEN":
                            Contact(ref address, addr.ADDRNAME, null);
                            Contact(ref address, addr.ADDRADRESS, ControlChar.LineBreak);
                            break;
                        case "DEPARTMENT":
                            Contact(ref address, addr.ADDRORG, null);
                            Contact(ref address, addr.ADDRPOST, ControlChar.LineBreak);
                            Contact(ref address, addr.ADDRDEP, ControlChar.LineBreak);
                            Contact(ref address, addr.ADDRNAME, " ");
                            break;
                    }

                    Cell cell2 = documentBuilder.InsertCell();
                    cell2.CellFormat.VerticalAlignment = CellVerticalAlignment.Top;
                    Paragraph paragraph2 = new Paragraph(document);
                    paragraph2.ParagraphFormat.Alignment = ParagraphAlignment.Left;

                    Run run2 = new Run(document)
                    {
                        Text = address ?? string.Empty
                    };
                    // The font is copied onto the run only when there is text to show.
                    if (!string.IsNullOrEmpty(address))
                    {
                        // A null builder font name keeps the run's own font name.
                        run2.Font.Name = documentBuilder.Font.Name ?? run2.Font.Name;
                        run2.Font.Size = documentBuilder.Font.Size;
                        run2.Font.Bold = documentBuilder.Font.Bold;
                        run2.Font.Italic = documentBuilder.Font.Italic;
                        run2.Font.Color = documentBuilder.Font.Color;
                    }

                    paragraph2.AppendChild(run2);
                    cell2.AppendChild(paragraph2);
                    documentBuilder.EndRow();

                    MarkNumber++;
                }

                documentBuilder.EndTable();
                table.SetBorders(LineStyle.None, 0, System.Drawing.Color.Empty);
                BookmarkText(document, BookmarkName, string.Empty);
            }
        }

        private static Table InsertTable(Document doc, Aspose.Words.Range rng, int numRows, int numColumns)
        {
            Table table = new Table(doc);
            table.SetBorders(LineStyle.None, 0, System.Drawing.Color.Empty);
            return table;
        }

        /// <summary>
        /// Returns the highest numeric suffix on any bookmark whose name starts with one of the
        /// prefixes, or 0 when none matches, e.g. SIGNERPOST12 gives 12. Each name is tested
        /// against the prefixes in order, and only the first match is parsed. An empty or
        /// non-integer suffix is ignored, so a plain SIGNERPOST counts as nothing.
        /// </summary>
        private static int GetLastNumBookmark(Document document, string[] bookmarkNames)
        {
            var lastMarkNum = 0;
            for (int i = 0; i < document.Range.Bookmarks.Count; i++)
            {
                string bookmarkName = document.Range.Bookmarks[i].Name;
                string numMark = null;
                foreach (var bookmarkValue in bookmarkNames)
                {
                    if (bookmarkName.StartsWith(bookmarkValue))
                    {
                        numMark = bookmarkName.Substring(bookmarkValue.Length);
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(numMark) && int.TryParse(numMark, out int lastMarkNum1))
                    lastMarkNum = (lastMarkNum1 > lastMarkNum) ? lastMarkNum1 : lastMarkNum;
            }
            return lastMarkNum;
        }

        /// <summary>
        /// Appends additional to str when additional has non-whitespace text, putting delimeter in
        /// front only if str already has such text. A null delimeter appends nothing, and a str
        /// that starts null stays null until a field is appended.
        /// </summary>
        private static void Contact(ref string str, string additional, string delimeter)
        {
            if (!string.IsNullOrWhiteSpace(additional))
            {
                //если уже есть какое-то значение в строке - ставим делимитер (если задан)
                if (!string.IsNullOrWhiteSpace(str))
                {
                    str += delimeter;
                }
                    
                str += additional;
            }
        }

        /// <summary>
        /// Writes signer and addressee fields into bookmarks numbered from 1 in list order, e.g.
        /// the second signer's name goes into SIGNERNAME2. Names the template lacks are skipped by
        /// BookmarkText, and null values become empty text.
        /// </summary>
        private static void FillBookmarks(Document document, TaskPassport passport, string taskPath)
        {
            for (int i = 0; i < passport.SIGNERLIST.Count; i++)
            {
                BookmarkText(document, string.Format("SIGNERPOST{0}", i + 1), passport.SIGNERLIST[i].SIGNERPOST);
                BookmarkText(document, string.Format("SIGNERNAME{0}", i + 1), passport.SIGNERLIST[i].SIGNERNAME);
                BookmarkText(document, string.Format("SIGNERORG{0}", i + 1), passport.SIGNERLIST[i].SIGNERORG);
                BookmarkText(document, string.Format("SIGNERDEP{0}", i + 1), passport.SIGNERLIST[i].SIGNERDEP);

                // Facsimile images need a task folder, so only the path-based Run overloads insert
                // them; the passport's file name is resolved against that folder.
                if (taskPath != null && passport.SIGNERLIST[i].DOCX_FACSIMILE_IMAGE != null)
                    BookmarkImage(document, string.Format("SIGNER_FACSIMILE{0}", i + 1), Path.Combine(taskPath, passport.SIGNERLIST[i].DOCX_FACSIMILE_IMAGE));
            }
            for (int j = 0; j < passport.ADDRLIST.Count; j++)
            {
                BookmarkText(document, string.Format("ADDRORG{0}", j + 1), passport.ADDRLIST[j].ADDRORG);
                BookmarkText(document, string.Format("ADDRSPOST{0}", j + 1), passport.ADDRLIST[j].ADDRSPOST);
                BookmarkText(document, string.Format("ADDRLPOST{0}", j + 1), passport.ADDRLIST[j].ADDRLPOST);
                BookmarkText(document, string.Format("ADDRNAME{0}", j + 1), passport.ADDRLIST[j].ADDRNAME);
                BookmarkText(document, string.Format("ADDRADRESS{0}", j + 1), passport.ADDRLIST[j].ADDRADRESS);
            }
            // The executor's name and phone go on two lines; a missing executor clears the
            // bookmark.
            BookmarkText(document, "EXECUTOR", passport.EXECUTOR != null ? $"{passport.EXECUTOR.EXECUTORNAME}\n{passport.EXECUTOR.EXECUTORPHONE}" : null);
            BookmarkText(document, "EXECUTOR_LN", passport.EXECUTOR_LN != null ? $"{passport.EXECUTOR_LN.EXECUTORNAME}\n{passport.EXECUTOR_LN.EXECUTORPHONE}" : null);
            BookmarkText(document, "EXECUTORPOST", passport.EXECUTORPOST);
            BookmarkText(document, "EXECUTORMAIL", passport.EXECUTORMAIL);
            BookmarkText(document, "ANNOTATION", passport.ANNOTATION);
            BookmarkText(document, "REFNUMDATE", passport.REFNUMDATE);
            BookmarkText(document, "REFCRPNUMDATE", passport.REFCRPNUMDATE);
            BookmarkText(document, "ACCOST", passport.ACCOST);
        }

        /// <summary>
        /// Clears bookmarks numbered above the list lengths. With 2 signers and SIGNERPOST4 as the
        /// highest signer bookmark, numbers 3 and 4 are emptied for every signer prefix, and
        /// addressees are handled the same way. Each cleared bookmark is removed, so SetMarks later
        /// skips it.
        /// </summary>
        private static void RemoveUnusedBookmarks(Document document, TaskPassport passport)
        {
            var postsMarks = new string[] { "SIGNERPOST", "SIGNERNAME", "SIGNERSTAMP", "SIGNERFACSIMILE", "SIGNERFACSIMILE_SIGN", "SIGNER_FACSIMILE" };
            var lastMarkNum = GetLastNumBookmark(document, postsMarks);
            // The bound lastMarkNum + 1 makes the highest number inclusive; when lastMarkNum is
            // not above the count, the loop does not run.
            for (int i = passport.SIGNERLIST.Count + 1; i < (lastMarkNum + 1); i++)
            {
                foreach (var bm in postsMarks)
                    BookmarkText(document, bm + i.ToString(), "");
            }
            var addrMarks = new string[] { "ADDRORG", "ADDRSPOST", "ADDRLPOST", "ADDRNAME", "ADDRADRESS" };
            lastMarkNum = GetLastNumBookmark(document, addrMarks);
            for (int i = passport.ADDRLIST.Count + 1; i < (lastMarkNum + 1); i++)
            {
                foreach (var bm in addrMarks)
                    BookmarkText(document, bm + i.ToString(), "");
            }
        }

        /// <summary>
        /// Maps the bracketed labels that SetMarks writes for registration stamps to the variable
        /// prefix that ScanTextLabelsFontSizes numbers per occurrence.
        /// </summary>
        private static readonly Dictionary<string, string> TextLabelVarNames = new Dictionary<string, string>()
        {
            { "[REGNUMSTAMP]", "RegNumKegel"},
            { "[REGDATESTAMP]" , "RegDateKegel"},
            { "[REGNUMDATESTAMP]", "RegNumDateKegel"}
        };

        /// <summary>
        /// Replaces stamp, date, facsimile and barcode bookmarks with bracketed labels made from
        /// their upper-case names. It records font sizes in document variables and reports which
        /// kinds were present through the out flags.
        /// </summary>
        private static void SetMarks(Document document, out bool regNumStamp, out bool regDateStamp, out bool regNumDateStamp, out bool facsimileSign)
        {
            regNumStamp = false;
            regDateStamp = false;
            regNumDateStamp = false;
            facsimileSign = false;

            // Names are copied to an array first because the helpers below remove bookmarks from
            // the collection being enumerated; they are upper-cased for the comparisons.
            foreach (var BookmarkName in document.Range.Bookmarks.Select(b => b.Name.ToUpper()).ToArray())
            {
                if (BookmarkName == "REGNUMSTAMP")
                {   //Для автоматического определения размера шрифта штампа регистрации
                    if (!regNumStamp)
                    {
                        // The font size is read before the label is written, while the bookmark
                        // still exists, because writing the label removes it.
                        BookmarkGetFontSize(document, BookmarkName, "RegNumKegel");
                        BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                        regNumStamp = true;
                    }
                }
                if (BookmarkName == "REGDATESTAMP")
                {   //Для автоматического определения размера шрифта штампа регистрации
                    if (!regDateStamp)
                    {
                        BookmarkGetFontSize(document, BookmarkName, "RegDateKegel");
                        BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                        regDateStamp = true;
                    }
                }
                if (BookmarkName == "REGNUMDATESTAMP")
                {   //Для автоматического определения размера шрифта штампа регистрации
                    if (!regNumDateStamp)
                    {
                        BookmarkGetFontSize(document, BookmarkName, "RegNumDateKegel");
                        BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                        regNumDateStamp = true;
                    }
                }
                // Every SIGNERSTAMP{n} gets its own label, e.g. [SIGNERSTAMP2]; these set no flag.
                if (BookmarkName.StartsWith("SIGNERSTAMP"))
                {
                    BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                }
                // All SIGNERDATE and SIGDT bookmarks store their size in the single SignDateKegel
                // variable, so the last one processed decides its value.
                if (BookmarkName.StartsWith("SIGNERDATE") || BookmarkName.StartsWith("SIGDT"))
                {
                    BookmarkGetFontSize(document, BookmarkName, "SignDateKegel");
                    BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                }
                if (BookmarkName.StartsWith("SIGNERFACSIMILE"))
                {
                    BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                    facsimileSign = true;
                }
                // A name starting with SIGNERFACSIMILE_SIGN also passed the test above, so the
                // first call has already consumed that bookmark when it was found; the flag is set
                // either way.
                if (BookmarkName.StartsWith("SIGNERFACSIMILE_SIGN"))
                {
                    BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                    facsimileSign = true;
                }
                // SIGNER_FACSIMILE bookmarks still present here are the ones FillBookmarks did not
                // replace with an image; they get a label but set no flag.
                if (BookmarkName.StartsWith("SIGNER_FACSIMILE"))
                {
                    BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                }
                if (BookmarkName.StartsWith("BARCODESTAMP"))
                {
                    BookmarkTextAndColor(document, BookmarkName, "[" + BookmarkName + "]");
                }
            }
            // Runs after all labels are written, since it searches the text for them.
            ScanTextLabelsFontSizes(document);
        }


        /// <summary>
        /// Numbers each run that contains a registration label in reading order, body then headers
        /// and footers for each section, and stores that run's font size. For example, the second
        /// run containing [REGDATESTAMP] at 14 pt sets variable "RegDateKegel 2" to "14". A run is
        /// counted once per label it contains.
        /// </summary>
        private static void ScanTextLabelsFontSizes(Document document)
        {
            var counts = TextLabelVarNames.Keys.ToDictionary(k => k, k => 0);
            var runs = document.Sections.Cast<Section>()
                .SelectMany(sec =>
                    sec.Body.GetChildNodes(NodeType.Run, true).Cast<Run>()
                        .Concat(sec.HeadersFooters.Cast<HeaderFooter>().SelectMany(hf =>
                            hf.GetChildNodes(NodeType.Run, true).Cast<Run>())))
                .ToList();
            foreach (var run in runs)
            {
                // Iterates over a copy of the keys because counts is updated inside the loop.
                foreach (var label in counts.Keys.ToList())
                {
                    if (run.Text.Contains(label))
                    {
                        counts[label] = counts[label] + 1;
                        var variableName = TextLabelVarNames[label] + " " + counts[label];
                        float fontSize = (float)run.Font.Size;
                        // Add is used for a new name and the indexer for an existing one;
                        // VariableExists compares names case-insensitively.
                        if (!VariableExists(document, variableName))
                        {
                            document.Variables.Add(variableName, fontSize.ToString());
                        }
                        else
                        {
                            document.Variables[variableName] = fontSize.ToString();
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Writes each free-form name/text pair from the passport. A name that is absent from the
        /// template, or was already consumed by an earlier step or earlier in the list, is skipped.
        /// </summary>
        private static void SetOtherMarks(Document document, TaskPassport passport)
        {
            foreach (var mark in passport.OTHERBOOKMARKLIST)
            {
                BookmarkText(document, mark.BOOKMARK_NAME, mark.BOOKMARK_TEXT);
            }
        }

        /// <summary>
        /// Writes a white label at a bookmark; a missing bookmark does nothing. When a Run follows
        /// the bookmark start, that run is coloured white and the text goes into the bookmark.
        /// Otherwise the builder writes white text at the bookmark and the bookmark is removed.
        /// </summary>
        private static void BookmarkTextAndColor(Document document, string bookmarkName, string text)
        {
            if (BookmarkRunType(document, bookmarkName))
            {
                BookmarkSetColor(document, bookmarkName);
                BookmarkText(document, bookmarkName, text);
            }
            else
            {
                DocumentBuilder builder = new DocumentBuilder(document);
                if (!builder.MoveToBookmark(bookmarkName))
                    return;

                builder.Font.Color = System.Drawing.Color.White;
                builder.Write(text);
                // Removing it here matches BookmarkText, so the bookmark cannot be filled again.
                document.Range.Bookmarks.Remove(bookmarkName);
            }
        }

        /// <summary>
        /// Replaces the bookmark's content with text, treating null as empty, then removes the
        /// bookmark while the text stays. A missing name is ignored, and since the bookmark is gone
        /// afterwards, a second call with the same name does nothing; the step order in Run relies
        /// on this.
        /// </summary>
        private static void BookmarkText(Document document, string bookmarkName, string text)
        {
            if (document.Range.Bookmarks.Any(x => x.Name == bookmarkName))
            {
                document.Range.Bookmarks[bookmarkName].Text = (text ?? string.Empty);
                document.Range.Bookmarks.Remove(bookmarkName);
            }
        }

        /// <summary>
        /// Puts an image file in place of a bookmark, sized as if scanned at 300 dpi. A missing
        /// file or a missing bookmark does nothing, and any exception is swallowed.
        /// </summary>
        private static void BookmarkImage(Document document, string bookmarkName, string imageFile)
        {
            if (!File.Exists(imageFile))
                return;

            try
            {
                if (document.Range.Bookmarks.Any(x => x.Name == bookmarkName))
                {
                    DocumentBuilder builder = new DocumentBuilder(document);                   
                    // The builder is positioned before BookmarkText removes the bookmark it has to
                    // find.
                    builder.MoveToBookmark(bookmarkName);

                    BookmarkText(document, bookmarkName, "");

                    using (SKBitmap bitmap = SKBitmap.Decode(imageFile))
                    {
                        float widthInPixels = bitmap.Width;
                        float heightInPixels = bitmap.Height;

                        // A point is 1/72 inch, so points = pixels × 72 / 300: a 600 × 300 px
                        // image becomes 144 × 72 pt, two by one inches.
                        float dpi = 72;
                        float dpiFacsimile = 300;
                        float widthInPoints = widthInPixels * dpi / dpiFacsimile;    // Конвертируем ширину в пункты
                        float heightInPoints = heightInPixels * dpi / dpiFacsimile;  // Конвертируем высоту в пункты

                        Shape shape = builder.InsertImage(imageFile, widthInPoints, heightInPoints);
                        // The image floats, with text not wrapped around it.
                        shape.WrapType = WrapType.None;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// True when a Run appears within the first two siblings after the bookmark start and
        /// before its end. For example, start, another bookmark start, then a run gives true; a run
        /// in third place, an empty bookmark or a missing one gives false.
        /// </summary>
        private static bool BookmarkRunType(Document document, string bookmarkName)
        {
            if (document.Range.Bookmarks.Any(x => x.Name == bookmarkName))
            {
                if (document.Range.Bookmarks[bookmarkName].BookmarkStart == null) return false;
                Node node = document.Range.Bookmarks[bookmarkName].BookmarkStart.NextSibling;
                if (node == null) return false;
                for (int i = 0; i < 2; i++)
                {
                    if (node is Run)
                        return true;
                    if (node is BookmarkEnd)
                        return false;
                    node = node.NextSibling;
                }
            }
            return false;
        }

        private static void BookmarkSetColor(Document document, string bookmarkName)
        {
            if (document.Range.Bookmarks.Any(x => x.Name == bookmarkName))
            {
                // Assumes BookmarkStart and its next sibling exist. Callers reach it only after
                // BookmarkRunType has returned true.
                Node node = document.Range.Bookmarks[bookmarkName].BookmarkStart.NextSibling;
                // Same two-sibling scan as BookmarkRunType; only the first Run found is turned
                // white.
                for (int i = 0; i < 2; i++)
                {
                    Run run = node as Run;
                    if (run != null)
                    {
                        run.Font.Color = System.Drawing.Color.White;
                        return;
                    }
                    if (node is BookmarkEnd)
                        return;
                    node = node.NextSibling;
                }
            }
        }

        /// <summary>
        /// Stores the font size at the bookmark as text in the named document variable, creating
        /// the variable with "0" first if needed. Nothing happens when the bookmark is missing.
        /// </summary>
        private static void BookmarkGetFontSize(Document document, string bookmarkName, string variableName)
        {
            if (document.Range.Bookmarks.Any(x => x.Name == bookmarkName))
            {
                if (!VariableExists(document, variableName))
                {
                    document.Variables.Add(variableName, "0");
                }
                document.Variables[variableName] = GetFontFromBookmark(document, bookmarkName);
            }
        }

        /// <summary>
        /// The size comes from the run right after the bookmark start, else from the first run
        /// anywhere in its paragraph, else from the paragraph mark's font. For example, an empty
        /// paragraph at 12 pt yields "12".
        /// </summary>
        private static string GetFontFromBookmark(Document document, string bookmarkName)
        {
            Run run = document.Range.Bookmarks[bookmarkName].BookmarkStart.NextSibling as Run;
            Paragraph paragraph = null;
            if (run == null)
            {
                paragraph = document.Range.Bookmarks[bookmarkName].BookmarkStart.GetAncestor(NodeType.Paragraph) as Paragraph;
                run = paragraph.GetChildNodes(NodeType.Run, true).FirstOrDefault() as Run;
            }
            if (run != null)
                return run.Font.Size.ToString();
            else if (paragraph != null)
                return paragraph.ParagraphBreakFont.Size.ToString();
            else
                return 0.ToString();
        }

        /// <summary>
        /// Case-insensitive scan of all document variables by name.
        /// </summary>
        private static bool VariableExists(Document document, string VariableName)
        {
            foreach (KeyValuePair<string, string> variable in document.Variables)
            {
                if (variable.Key.ToUpper() == VariableName.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces STAMPCORNER with the image file, wrapped square, when the file exists; errors
        /// while inserting are swallowed.
        /// </summary>
        private static void StampCorner(Document document, string stampCornerPng)
        {
            string bookmarkName = "STAMPCORNER";
            if (document.Range.Bookmarks.Where(x => x.Name == bookmarkName).FirstOrDefault() != null)
            {
                if (File.Exists(stampCornerPng))
                {
                    try
                    {
                        var builder = new DocumentBuilder(document);
                        // The builder is positioned first, since BookmarkText below removes the
                        // bookmark.
                        builder.MoveToBookmark(bookmarkName);

                        BookmarkText(document, bookmarkName, "");

                        var stampImage = builder.InsertImage(stampCornerPng);
                        stampImage.WrapType = WrapType.Square;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Stream version; a null or empty stream leaves the bookmark and its text in place for
        /// later steps.
        /// </summary>
        private static void StampCorner(Document document, Stream cornerStamp)
        {
            string bookmarkName = "STAMPCORNER";
            if (document.Range.Bookmarks.Where(x => x.Name == bookmarkName).FirstOrDefault() != null)
            {
                if (cornerStamp != null && cornerStamp.Length > 0)
                {
                    try
                    {
                        DocumentBuilder builder = new DocumentBuilder(document);
                        builder.MoveToBookmark(bookmarkName);
                        BookmarkText(document, bookmarkName, "");
                        Shape stampImage = builder.InsertImage(cornerStamp);
                        stampImage.WrapType = WrapType.Square;
                    }
                    catch { }
                }
            }
        }
    }
}
