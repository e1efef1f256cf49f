/*
 * Finds placeholder markers such as [REGNUMSTAMP] or [SIGNERSTAMP3] in a PDF and records where
 * each one sits, so stamps can later be placed there. Callers pass an array of StampTarget
 * entries, each holding a marker text they care about. FindStampTargets scans every page with a
 * regex text absorber and hides each matched fragment. For each match it appends a TargetXYP
 * (page, left X, top Y) to the first entry whose TargetText equals the matched text. Both
 * overloads run the same scan: one opens the PDF from a stream, and the other works on a Document
 * the caller already holds.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.Converter.Converters.TaskToPdf
{
    public class PdfAnalizer
    {
        /// <summary>
        /// Pairs one marker text with every position found for it; Targets starts empty and gains
        /// one entry per occurrence, in the order the absorber reports them.
        /// </summary>
        public class StampTarget
        {
            public string TargetText { get; set; }
            public string PropertyName { get; set; }
            public int SignerNum { get; set; }
            /// <summary>
            /// Null while no occurrence has been found, so reading it, including through ToString,
            /// needs at least one target in the list.
            /// </summary>
            public TargetXYP FirstTarget => Targets.FirstOrDefault();
            public List<TargetXYP> Targets { get; set; } = new List<TargetXYP>();

            public StampTarget()
            { }

            public StampTarget(string targetText, string propertyName)
            {
                TargetText = targetText;
                PropertyName = propertyName;
            }

            public StampTarget(string targetText, string propertyName, int signerIndex )
            {
                TargetText = targetText;
                PropertyName = propertyName;
                SignerNum = signerIndex;
            }

            public override string ToString()
            {
                return $"{FirstTarget.X} - {FirstTarget.Y} - {(FirstTarget.Page == null ? 0 : FirstTarget.Page)}   {TargetText}";
            }
        }

        public class TargetXYP
        {
            public float X { get; set; }
            public float Y { get; set; }
            public double X1 { get; set; }
            public double Y2 { get; set; }
            public string Y11 { get; set; }
            /// <summary>
            /// Joins X, Y and page with colons, so X 72.5, Y 700 on page 2 gives "72.5:700:2"; a
            /// null page leaves the last part empty.
            /// </summary>
            public string XYP => $"{this.X}:{this.Y}:{this.Page}";
            public int? Page { get; set; }

            public override string ToString()
            {
                return $"{X}, {Y}, {Page}";
            }
        }

        /// <summary>
        /// Поиск позиций в документе для замены
        /// </summary>
        /// <param name="searchStamps">Массив строк поиска</param>
        public static void FindStampTargets(System.IO.Stream output, StampTarget[] searchStamps)
        {
            using var pdfDocument = new Document(output);

            // Numbered markers accept 1 to 999 with no leading zero, so [SIGNERDATE12] matches but
            // [SIGNERDATE0] and [SIGNERDATE1000] do not.
            TextFragmentAbsorber textFragmentAbsorber =
                new TextFragmentAbsorber(
                    "\\[REGNUMSTAMP\\]|\\[REGDATESTAMP\\]|\\[REGNUMDATESTAMP\\]|\\[BARCODESTAMP\\]|\\[SIGNERSTAMP[1-9][0-9]{0,2}\\]|\\[SIGNERDATE[1-9][0-9]{0,2}\\]|\\[SIGDT[1-9][0-9]{0,2}\\]|\\[SIGNERFACSIMILE[1-9][0-9]{0,2}\\]|\\[SIGNERFACSIMILE_SIGN[1-9][0-9]{0,2}\\]|\\[SIGNER_FACSIMILE[1-9][0-9]{0,2}\\]");
            // The true argument turns on regular-expression search; without it the pattern would
            // be matched as literal text.
            TextSearchOptions textSearchOptions = new TextSearchOptions(true);
            textFragmentAbsorber.TextSearchOptions = textSearchOptions;
            //Accepting Absorer for document's pages
            pdfDocument.Pages.Accept(textFragmentAbsorber);
            foreach (TextFragment textFragment in textFragmentAbsorber.TextFragments)
            {
                // Marks the marker text invisible in the loaded document so it does not show under
                // a stamp placed at this spot.
                textFragment.TextState.Invisible = true;

                {
                    TargetXYP targetCoordinate = new TargetXYP()
                    {
                        Page = textFragment.Page.Number,
                        X = (float)textFragment.Position.XIndent,
                        Y = (float)textFragment.Rectangle.URY,
                    };

                    // Uses an exact, case-sensitive text match; a fragment with no matching entry
                    // is dropped, and when several entries share the same TargetText only the
                    // first collects positions.
                    searchStamps
                        .FirstOrDefault(s => s.TargetText == textFragment.Text)
                        ?.Targets.Add(targetCoordinate);
                }

            }
        }

        //Не отличается от варианта input в Stream
        public static void FindStampTargets(Document doc, StampTarget[] searchStamps)
        {
            TextFragmentAbsorber textFragmentAbsorber =
                new TextFragmentAbsorber(
                    "\\[REGNUMSTAMP\\]|\\[REGDATESTAMP\\]|\\[REGNUMDATESTAMP\\]|\\[BARCODESTAMP\\]|\\[SIGNERSTAMP[1-9][0-9]{0,2}\\]|\\[SIGNERDATE[1-9][0-9]{0,2}\\]|\\[SIGDT[1-9][0-9]{0,2}\\]|\\[SIGNERFACSIMILE[1-9][0-9]{0,2}\\]|\\[SIGNERFACSIMILE_SIGN[1-9][0-9]{0,2}\\]|\\[SIGNER_FACSIMILE[1-9][0-9]{0,2}\\]");
            TextSearchOptions textSearchOptions = new TextSearchOptions(true);
            textFragmentAbsorber.TextSearchOptions = textSearchOptions;
            //Accepting Absorer for document's pages
            doc.Pages.Accept(textFragmentAbsorber);
            foreach (TextFragment textFragment in textFragmentAbsorber.TextFragments)
            {
                // Here the hidden markers stay on the caller's Document object, so they carry over
                // if the caller saves it.
                textFragment.TextState.Invisible = true;

                {
                    TargetXYP targetCoordinate = new TargetXYP()
                    {
                        Page = textFragment.Page.Number,
                        X = (float)textFragment.Position.XIndent,
                        Y = (float)textFragment.Rectangle.URY,
                    };

                    searchStamps
                        .FirstOrDefault(s => s.TargetText == textFragment.Text)
                        ?.Targets.Add(targetCoordinate);
                }

            }
        }
    }
}
