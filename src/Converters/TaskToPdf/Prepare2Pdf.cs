/*
 * Converts a Word document into a PDF/A-1a file, appends PDF attachments, and records where
 * placeholder markers sit in the result. Each public Run follows the same order: read the
 * point-size variables (names ending in Kegel) from the Word document, save it to PDF, append the
 * attachments and note how many pages came from the main document, then search the combined PDF
 * for bracketed markers such as [REGNUMSTAMP] or [SIGNERSTAMPn]. The positions found are keyed
 * with signer identifiers from the task passport. They are merged with the point sizes and the
 * passport's custom properties into one string dictionary, which ModifyPdf writes into the
 * document information of a rebuilt copy. The returned Prepare2PdfResult reports how many
 * signature and date markers lie on main pages and which registration and facsimile markers were
 * seen.
 */
using Aspose.Pdf;
using Aspose.Words;
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Document = Aspose.Words.Document;
using Page = Aspose.Pdf.Page;
using PdfFormat = Briraria.Platform.Converter.Types.PdfFormat;
using PdfSaveOptions = Aspose.Words.Saving.PdfSaveOptions;
using Aspose.Pdf.Facades;
using Aspose.Words.Saving;
using System.Linq;
using Aspose.Pdf.Text;
using System.Text;

namespace Briraria.Platform.Converter.Converters.TaskToPdf;

/// <summary>
/// Holds no state. Every call works only on the streams, paths and dictionaries passed to it, and
/// each Run creates its own xmp dictionary.
/// </summary>
public static class Prepare2Pdf
{
    /// <summary>
    /// The passport arrives as raw XML in a stream; a null or empty stream yields an empty
    /// passport. The output stream must be readable, writable and seekable, because it is written,
    /// rewound, reloaded and rewritten several times. It is left at position 0 for the caller.
    /// </summary>
    public static Prepare2PdfResult Run(
        Stream doc, // Основные табы + вложения  
        Stream xml, // Паспорт
        Stream output,
        List<string> attachments,
        List<string> clearMarks,
        PdfFormat pdfFormat,
        PdfVersion pdfVersion,
        int pdfExportOptimize
    )
    {
        // The Words license is set before the Document is constructed, so both loading and saving
        // run licensed.
        SetAsposeLicense.WordsLicense();
        Document document = new Document(doc);

        // Variables are read before the document is saved, because the PDF carries no document
        // variables. A missing or unparsable variable comes back as 0, which later code treats as
        // not set.
        ReadVariables(document, out var regNumKegel, out var regDateKegel, out var regNumDateKegel, out var signDateKegel);
        var indexedKegels = ReadIndexedKegels(document);

        Save(document, output, pdfExportOptimize);

        // Saving leaves the stream at its end. Attach rewinds it too, but only after its early
        // return for an empty list, so rewinding here keeps the stream consistent either way.
        output.Position = 0;
        // mainPages holds the page count of the converted document alone. When nothing is attached
        // it is int.MaxValue, so every page then counts as a main page.
        var mainPages = Attach(output, attachments, clearMarks);

        // Attach may rewrite the stream and leave it at its end, while the marker search has to
        // read from the start.
        output.Position = 0;

        Dictionary<string, string> xmp = new Dictionary<string, string>();
        var prepare2PdfResult = SetPdfProperties(xml, output, mainPages, pdfFormat, pdfVersion, xmp,
            regNumKegel, regDateKegel, regNumDateKegel, signDateKegel, indexedKegels);

        // Left at 0 so the caller can read the finished PDF without seeking.
        output.Position = 0;

        return prepare2PdfResult;
    }

    /// <summary>
    /// Same flow as the stream-passport overload, but the passport is already parsed, so no XML is
    /// read.
    /// </summary>
    public static Prepare2PdfResult Run(
        Stream doc, // Основные табы + вложения  
        TaskPassport passport, // Паспорт
        Stream output,
        List<string> attachments,
        List<string> clearMarks,
        PdfFormat pdfFormat,
        PdfVersion pdfVersion,
        int pdfExportOptimize
    )
    {
        SetAsposeLicense.WordsLicense();
        Document document = new Document(doc);

        ReadVariables(document, out var regNumKegel, out var regDateKegel, out var regNumDateKegel, out var signDateKegel);
        var indexedKegels = ReadIndexedKegels(document);

        Save(document, output, pdfExportOptimize);

        output.Position = 0;
        var mainPages = Attach(output, attachments, clearMarks);

        output.Position = 0;

        Dictionary<string, string> xmp = new Dictionary<string, string>();
        var prepare2PdfResult = SetPdfProperties(passport, output, mainPages, pdfFormat, pdfVersion, xmp,
            regNumKegel, regDateKegel, regNumDateKegel, signDateKegel, indexedKegels);

        output.Position = 0;

        return prepare2PdfResult;
    }

    /// <summary>
    /// Attachments arrive as streams, each paired with a flag that says whether its markers are
    /// blanked. Unlike the path-based lists, these attachments have no signatures removed before
    /// they are appended.
    /// </summary>
    public static Prepare2PdfResult Run(
        Stream doc, // Основные табы + вложения
        TaskPassport passport, // Паспорт
        Stream output,
        Dictionary<Stream, bool> attachments,
        PdfFormat pdfFormat,
        PdfVersion pdfVersion,
        int pdfExportOptimize
    )
    {
        SetAsposeLicense.WordsLicense();
        Document document = new Document(doc);

        ReadVariables(document, out var regNumKegel, out var regDateKegel, out var regNumDateKegel, out var signDateKegel);
        var indexedKegels = ReadIndexedKegels(document);

        Save(document, output, pdfExportOptimize);

        output.Position = 0;

        // Attachments are appended in the order the dictionary enumerates them.
        var mainPages = Attach(output, attachments);

        output.Position = 0;

        Dictionary<string, string> xmp = new Dictionary<string, string>();
        var prepare2PdfResult = SetPdfProperties(passport, output, mainPages, pdfFormat, pdfVersion, xmp,
            regNumKegel, regDateKegel, regNumDateKegel, signDateKegel, indexedKegels);

        output.Position = 0;

        return prepare2PdfResult;
    }

    /// <summary>
    /// Works on an already loaded Word document and passes the passport path on to
    /// SetPdfProperties, where a null or empty path yields an empty passport. The result is written
    /// into the caller's stream, which is left at position 0.
    /// </summary>
    public static Prepare2PdfResult Run(
        Document document, // Основные табы + вложения
        string inputXmlPath, // Паспорт
        Stream output,
        List<string> attachments,
        List<string> clearMarks,
        PdfFormat pdfFormat,
        PdfVersion pdfVersion,
        int pdfExportOptimize
    )
    {
        ReadVariables(document, out var regNumKegel, out var regDateKegel, out var regNumDateKegel, out var signDateKegel);
        var indexedKegels = ReadIndexedKegels(document);

        Save(document, output, pdfExportOptimize);

        output.Position = 0;
        var mainPages = Attach(output, attachments, clearMarks);

        output.Position = 0;

        Dictionary<string, string> xmp = new Dictionary<string, string>();
        var prepare2PdfResult = SetPdfProperties(
            inputXmlPath, 
            output, 
            mainPages, 
            pdfFormat, 
            pdfVersion, 
            xmp,
            regNumKegel, 
            regDateKegel, 
            regNumDateKegel, 
            signDateKegel, 
            indexedKegels
        );

        output.Position = 0;

        return prepare2PdfResult;
    }
    
    /// <summary>
    /// Path-based variant. The caller supplies the save options, so compliance and image settings
    /// are whatever opt holds, not the PDF/A-1a and JPEG settings of the stream Save. The PDF at
    /// outputPath is replaced in place, and nothing is rewound because no stream is involved.
    /// </summary>
    public static Prepare2PdfResult Run(
        Document document, // Основные табы + вложения  
        string inputXmlPath, // Паспорт
        string outputPath,
        List<string> attachments,
        List<string> clearMarks,
        PdfFormat pdfFormat,
        PdfVersion pdfVersion,
        PdfSaveOptions opt
    )
    {
        ReadVariables(document, out var regNumKegel, out var regDateKegel, out var regNumDateKegel, out var signDateKegel);
        var indexedKegels = ReadIndexedKegels(document);

        Save(document, outputPath, opt);
        
        // Attach reopens the saved file, appends the attachments and saves back over the same
        // path.
        var mainPages = Attach(outputPath, attachments, clearMarks);

        Dictionary<string, string> xmp = new Dictionary<string, string>();
        return SetPdfProperties(
            inputXmlPath, 
            outputPath, 
            mainPages, 
            pdfFormat, 
            pdfVersion, 
            xmp,
            regNumKegel, 
            regDateKegel, 
            regNumDateKegel, 
            signDateKegel, 
            indexedKegels
        );
    }

    /// <summary>
    /// Fills the four unindexed point sizes. Each is 0 when its variable is absent or its value
    /// does not parse as a float.
    /// </summary>
    private static void ReadVariables(
        Document document,
        out float regNumKegel,
        out float regDateKegel,
        out float regNumDateKegel,
        out float signDateKegel)
    {
        TryGetVariableValue(document, "RegNumKegel", out regNumKegel);
        TryGetVariableValue(document, "RegDateKegel", out regDateKegel);
        TryGetVariableValue(document, "RegNumDateKegel", out regNumDateKegel);
        TryGetVariableValue(document, "SignDateKegel", out signDateKegel);
    }

    /// <summary>
    /// Collects indexed point sizes whose variable name is a prefix, a space and anything after it;
    /// for example, a variable "RegNumKegel 2" with value "9.5" becomes result["RegNumKegel 2"] =
    /// 9.5. The unindexed names do not match, because the space is required. Later lookups ignore
    /// case, since the dictionary uses OrdinalIgnoreCase.
    /// </summary>
    private static Dictionary<string, float> ReadIndexedKegels(Document document)
    {
        var result = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        // SignDateKegel is not among the prefixes, so signature dates only ever get the single
        // unindexed size.
        var prefixes = new[] { "RegNumKegel", "RegDateKegel", "RegNumDateKegel" };
        foreach (var kv in document.Variables)
        {
            foreach (var prefix in prefixes)
            {
                // "RegNumKegel " and "RegNumDateKegel " differ before the space, so a key matches
                // at most one prefix; break stops the inner loop at that match.
                if (kv.Key.StartsWith(prefix + " ", StringComparison.OrdinalIgnoreCase))
                {
                    // Values that fail to parse are dropped without notice. float.TryParse uses
                    // the current culture, so whether "9.5" or "9,5" parses depends on it.
                    if (float.TryParse(kv.Value, out var val))
                        result[kv.Key] = val;
                    break;
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// pdfExportOptimize selects image handling. 0 keeps the save defaults, a negative value means
    /// JPEG at quality 20, and a positive value is used as the JPEG quality itself; for example, 75
    /// gives quality 75.
    /// </summary>
    private static void Save(Document document, Stream output, int pdfExportOptimize)
    {
        PdfSaveOptions opt = new PdfSaveOptions();
        if (pdfExportOptimize != 0)
        {
            opt.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
            opt.ImageCompression = PdfImageCompression.Jpeg;
        }

        // The stream flow always produces PDF/A-1a here. The requested pdfFormat and pdfVersion
        // are applied only later, by ConvertCollageToOtherPdfVersion in ModifyPdf.
        opt.Compliance = PdfCompliance.PdfA1a;
         
        // Writes at the stream's current position and leaves the stream at the end of the written
        // PDF.
        document.Save(output, opt);
    }
    
    private static void Save(Document document, string outputPath, PdfSaveOptions opt)
    {
        document.Save(outputPath, opt);
    }

    /// <summary>
    /// Returns the page count of the document in output before anything is appended. Each
    /// attachment path is first stripped of signatures on disk and then loaded. If its path is in
    /// clearMarks, its markers are blanked, so none of them show up in the later search. Pages are
    /// appended in list order.
    /// </summary>
    private static int Attach(Stream output, List<string> attachments, List<string> clearMarks)
    {
        if (attachments == null || attachments.Count == 0)
        {
            return int.MaxValue;
        }

        // The PDF license is set only once attachments exist, since the early return above does no
        // PDF work.
        SetAsposeLicense.PdfLicense();

        output.Position = 0;
        using Aspose.Pdf.Document result = new Aspose.Pdf.Document(output);

        var mainPages = result.Pages.Count;

        foreach (string attachment in attachments)
        {
            // This changes the attachment file itself, so the file on disk loses its signatures.
            // It runs before the file is opened below, so the loaded document already has none.
            ClearAllSignature(attachment);

            using Aspose.Pdf.Document doc = new Aspose.Pdf.Document(attachment);

            // clearMarks is matched against the exact path string, case-sensitively, so the same
            // file written with a different path string is not cleared.
            if (clearMarks != null && clearMarks.Contains(attachment))
            {
                ClearAllMarks(doc); 
            }

            // Adds all pages of the attachment after the current last page of the combined
            // document.
            result.Pages.Add(doc.Pages);             
        }

        // Saves back into the same stream it was loaded from, replacing the main PDF with the
        // combined one.
        result.Save(output);

        return mainPages;
    }

    /// <summary>
    /// Stream variant of Attach. Each key is an attachment PDF and its value says whether to blank
    /// its markers. Signatures are not removed, and the return value is the same as in the list
    /// overload.
    /// </summary>
    private static int Attach(Stream output, Dictionary<Stream, bool> attachments)
    {
        if (attachments == null || attachments.Count == 0)
            return int.MaxValue;

        SetAsposeLicense.PdfLicense();

        output.Position = 0;
        using var result = new Aspose.Pdf.Document(output);

        var mainPages = result.Pages.Count;

        foreach (var attachment in attachments)
        {
            using var doc = new Aspose.Pdf.Document(attachment.Key);

            if (attachment.Value)
            {
                ClearAllMarks(doc);
            }

            result.Pages.Add(doc.Pages);
        }

        result.Save(output);

        return mainPages;
    }

    /// <summary>
    /// Public file-path variant. It loads outputPath, appends every attachment, saves back to the
    /// same path and returns the original page count, or int.MaxValue when the list is null or
    /// empty.
    /// </summary>
    public static int Attach(string outputPath, List<string> attachments, List<string> clearMarks)
    {
        if (attachments == null || attachments.Count == 0)
        {
            return int.MaxValue;
        }

        using (Aspose.Pdf.Document result = new Aspose.Pdf.Document(outputPath))
        {
            var mainPages = result.Pages.Count;
    
            foreach (string attachment in attachments)
            {
                ClearAllSignature(attachment);

                using Aspose.Pdf.Document doc = new Aspose.Pdf.Document(attachment);
                if (clearMarks != null && clearMarks.Contains(attachment))
                {
                    ClearAllMarks(doc); 
                }
                result.Pages.Add(doc.Pages);             
            }

            result.Save(outputPath);

            return mainPages;            
        }
    }

    /// <summary>
    /// Removes every signature reported by GetSignNames. The file is written back to its own path
    /// only when at least one signature was found, so unsigned attachments are left untouched on
    /// disk.
    /// </summary>
    private static void ClearAllSignature(string pdfFile)
    {
        using (PdfFileSignature pdfSignature = new PdfFileSignature())
        {
            pdfSignature.BindPdf(pdfFile);
            
            var signNames = pdfSignature.GetSignNames(true);

            for (var i = 0; i < signNames.Count; i++)
            {
                pdfSignature.RemoveSignature(signNames[i]);
            }

            if (signNames.Count > 0)
            {
                pdfSignature.Save(pdfFile);
            }
        }
    }

    /// <summary>
    /// Blanks placeholder markers in one loaded document so the later search does not find them.
    /// The pattern covers the four fixed markers and the numbered signer markers with numbers 1 to
    /// 999 written without a leading zero; for example, it matches [SIGNERSTAMP7] and [SIGDT12] but
    /// not [SIGNERSTAMP0] or [SIGNERSTAMP07].
    /// </summary>
    private static void ClearAllMarks(Aspose.Pdf.Document document)
    {
        var textFragmentAbsorber =
            new TextFragmentAbsorber(
                @"\[REGNUMSTAMP\]|\[REGDATESTAMP\]|\[REGNUMDATESTAMP\]|" +
                @"\[BARCODESTAMP\]|" +
                @"\[SIGNERSTAMP[1-9][0-9]{0,2}\]|\[SIGNERDATE[1-9][0-9]{0,2}\]|\[SIGDT[1-9][0-9]{0,2}\]|" +
                @"\[SIGNERFACSIMILE[1-9][0-9]{0,2}\]|\[SIGNERFACSIMILE_SIGN[1-9][0-9]{0,2}\]|\[SIGNER_FACSIMILE[1-9][0-9]{0,2}\]");

        // The true argument makes the search treat the pattern as a regular expression; otherwise
        // the brackets and alternation would be searched literally.
        var textSearchOptions = new TextSearchOptions(true);

        textFragmentAbsorber.TextSearchOptions = textSearchOptions;

        document.Pages.Accept(textFragmentAbsorber);

        foreach(var textFragment in textFragmentAbsorber.TextFragments)
        {
            // Each match is replaced by as many spaces as it had characters, so the text keeps its
            // length while the marker itself disappears.
            textFragment.Text = new string(' ', textFragment.Text.Length);
        }
    }
    
    /// <summary>
    /// Shared logic of every SetPdfProperties overload. It finds the markers, adds the non-zero
    /// point sizes and adds one entry per marker position, keyed by marker type and, for signer
    /// markers, the signer's identifier. It then adds passport custom properties whose names are
    /// not yet taken and rewrites the PDF through ModifyPdf. Every entry except the custom
    /// properties is added with Dictionary.Add, so a repeated key throws.
    /// </summary>
    private static Prepare2PdfResult SetPdfProperties(
        TaskPassport passport, // Паспорт
        Stream output,
        int mainPages,
        PdfFormat pdfFormat,
        PdfVersion pdfVersion,
        Dictionary<string, string> xmp,
        float regNumKegel,
        float regDateKegel,
        float regNumDateKegel,
        float signDateKegel,
        Dictionary<string, float> indexedKegels = null
    )
    {
        // Only markers with at least one position are returned. Each entry carries its marker
        // text, property name, signer number and positions.
        var exportTargets = FindStamps(output);
        // These flags are true when the marker appears anywhere, attachment pages included, unlike
        // the signature counts below.
        var exportRegNumMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGNUMSTAMP]") != null;
        var exportRegDateMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGDATESTAMP]") != null;
        var exportRegNumDateMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGNUMDATESTAMP]") != null;
        
        // True for any of the three facsimile marker kinds, since all their texts contain
        // "FACSIMILE".
        var exportFacsimileMark = exportTargets.FirstOrDefault(s => s.TargetText.Contains("FACSIMILE")) != null;

        var exportSignatureStampsCount = 0;
        var exportSignatureDateCount = 0;

        // A zero size is treated as absent and gets no entry. The same zero test later tells
        // AddManyXYPWithKegels whether an unindexed size exists.
        if (regNumKegel != 0)
        {
            xmp.Add("RegNumKegel", regNumKegel.ToString());
        }
        
        if (regDateKegel != 0)
        {
            xmp.Add("RegDateKegel", regDateKegel.ToString());
        }

        if (regNumDateKegel != 0)
        {
            xmp.Add("RegNumDateKegel", regNumDateKegel.ToString());
        }

        // FindStamps sets PropertyName to exact values and none is a prefix of another, so at most
        // one branch below runs per marker.
        foreach (PdfAnalizer.StampTarget s in exportTargets)
        {
            if (s.PropertyName.StartsWith("SignXYP"))
            {
                // Markers for signers beyond the passport's signer list get no position entry,
                // which also keeps SIGNERLIST[SignerNum - 1] in range. For example, with 2
                // signers, [SIGNERSTAMP3] is skipped here but still counted below.
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }

                // This counts markers, not positions: a signer marker with three positions on main
                // pages adds 1. A marker whose every position is on an attachment page, with a
                // page number greater than mainPages, is not counted.
                if (s.Targets.Any(t => t.Page <= mainPages))
                {
                    exportSignatureStampsCount++;
                }
            }

            // Both [SIGNERDATEn] and [SIGDTn] arrive under this name, so one signer can pass
            // through here twice; AddSignDateXYP numbers the second set of positions after the
            // first.
            if (s.PropertyName.StartsWith("SignDateXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignDateXYP(passport, s, xmp, signDateKegel);
                }

                if (s.Targets.Any(t => t.Page <= mainPages))
                {
                    exportSignatureDateCount++;
                }
            }

            // Facsimile markers only get position entries and add to no count.
            if (s.PropertyName.StartsWith("SignFaxXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            if (s.PropertyName.StartsWith("SignFaxSignXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            if (s.PropertyName.StartsWith("Sign_FaxXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            // The last argument is true when the unindexed size variable was present and non-zero;
            // it shifts which indexed size is paired with which position.
            if (s.PropertyName == "RegNumDateXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegNumDateKegel", s, xmp, indexedKegels, regNumDateKegel != 0);
            }

            if (s.PropertyName == "BarCodeXYP")
            {
                // Only the first barcode position is written, even if the marker appears more than
                // once.
                xmp.Add(s.PropertyName, s.FirstTarget.XYP);
            } 
            
            if (s.PropertyName == "RegNumXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegNumKegel", s, xmp, indexedKegels, regNumKegel != 0);
            }
            
            if (s.PropertyName == "RegDateXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegDateKegel", s, xmp, indexedKegels, regDateKegel != 0);
            }
        }
        
        // Добавляем кастомные XMP поля. Унификация c Messages и TaskParser (Z08203)
        if (passport.CustomProperties != null && passport.CustomProperties.Any())
        {
            // Computed entries take precedence: a custom property whose name matches a marker or
            // size key is skipped.
            foreach (CustomProperty cp in passport.CustomProperties)
            {
                if (!xmp.ContainsKey(cp.Name))
                {
                    xmp.Add(cp.Name, cp.Value);
                }                                              
            }
        }
        
        // Rewrites output with the collected entries; WriteCustomProperties decides how they go
        // into the document information.
        ModifyPdf(output, pdfFormat, pdfVersion, xmp, WriteCustomProperties);
       
        return new Prepare2PdfResult(
            exportSignatureStampsCount, 
            exportSignatureDateCount, 
            exportRegNumMark, 
            exportRegDateMark, 
            exportRegNumDateMark,
            exportFacsimileMark);       
    }
    
    /// <summary>
    /// Stream-passport variant. It parses xml only when the stream is non-null and non-empty,
    /// otherwise uses a blank passport, and then follows the same steps as the parsed-passport
    /// overload.
    /// </summary>
    private static Prepare2PdfResult SetPdfProperties(
       Stream xml, // Паспорт
       Stream output,
       int mainPages,
       PdfFormat pdfFormat,
       PdfVersion pdfVersion,
       Dictionary<string, string> xmp,
       float regNumKegel,
       float regDateKegel,
       float regNumDateKegel,
       float signDateKegel,
       Dictionary<string, float> indexedKegels = null)
    {
        var exportTargets = FindStamps(output);
        var exportRegNumMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGNUMSTAMP]") != null;
        var exportRegDateMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGDATESTAMP]") != null;
        var exportRegNumDateMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGNUMDATESTAMP]") != null;
        
        var exportFacsimileMark = exportTargets.FirstOrDefault(s => s.TargetText.Contains("FACSIMILE")) != null;

        var exportSignatureStampsCount = 0;
        var exportSignatureDateCount = 0;

        TaskPassport passport;
        // Reading Length needs a seekable stream. The passport is parsed only after the marker
        // search has run over output.
        if (xml != null && xml.Length > 0)
        {
            passport = PassportHelper.ReadXml(xml);
        }
        else
        {
            passport = new TaskPassport();
        }

        if (regNumKegel != 0)
        {
            xmp.Add("RegNumKegel", regNumKegel.ToString());
        }
        
        if (regDateKegel != 0)
        {
            xmp.Add("RegDateKegel", regDateKegel.ToString());
        }

        if (regNumDateKegel != 0)
        {
            xmp.Add("RegNumDateKegel", regNumDateKegel.ToString());
        }
        
        foreach (var s in exportTargets)
        {
            if (s.PropertyName.StartsWith("SignXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }

                if (s.Targets.Any(t => t.Page <= mainPages))
                {
                    exportSignatureStampsCount++;
                }
            }

            if (s.PropertyName.StartsWith("SignDateXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignDateXYP(passport, s, xmp, signDateKegel);
                }

                if (s.Targets.Any(t => t.Page <= mainPages))
                {
                    exportSignatureDateCount++;
                }
            }

            if (s.PropertyName.StartsWith("SignFaxXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            if (s.PropertyName.StartsWith("SignFaxSignXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            if (s.PropertyName.StartsWith("Sign_FaxXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            if (s.PropertyName == "RegNumDateXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegNumDateKegel", s, xmp, indexedKegels, regNumDateKegel != 0);
            }

            if (s.PropertyName == "BarCodeXYP")
            {
                xmp.Add(s.PropertyName, s.FirstTarget.XYP);
            }

            if (s.PropertyName == "RegNumXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegNumKegel", s, xmp, indexedKegels, regNumKegel != 0);
            }

            if (s.PropertyName == "RegDateXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegDateKegel", s, xmp, indexedKegels, regDateKegel != 0);
            }
        }

        // Добавляем кастомные XMP поля. Унификация c Messages и TaskParser (Z08203)
        if (passport.CustomProperties != null && passport.CustomProperties.Any())
        {
            foreach (CustomProperty cp in passport.CustomProperties)
            {
                if (!xmp.ContainsKey(cp.Name))
                {
                    xmp.Add(cp.Name, cp.Value);
                }
            }
        }

        ModifyPdf(output, pdfFormat, pdfVersion, xmp, WriteCustomProperties);
        
        return new Prepare2PdfResult(
            exportSignatureStampsCount, 
            exportSignatureDateCount, 
            exportRegNumMark, 
            exportRegDateMark, 
            exportRegNumDateMark,
            exportFacsimileMark);       
    }
    
    /// <summary>
    /// The passport comes as the string that Run receives as inputXmlPath; a null or empty string
    /// falls back to a blank passport. The remaining steps match the other stream overloads.
    /// </summary>
    private static Prepare2PdfResult SetPdfProperties(
        string xml, // Паспорт
        Stream output,
        int mainPages,
        PdfFormat pdfFormat,
        PdfVersion pdfVersion,
        Dictionary<string, string> xmp,
        float regNumKegel,
        float regDateKegel,
        float regNumDateKegel,
        float signDateKegel,
        Dictionary<string, float> indexedKegels = null)
    {
        var exportTargets = FindStamps(output);
        var exportRegNumMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGNUMSTAMP]") != null;
        var exportRegDateMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGDATESTAMP]") != null;
        var exportRegNumDateMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGNUMDATESTAMP]") != null;
        
        var exportFacsimileMark = exportTargets.FirstOrDefault(s => s.TargetText.Contains("FACSIMILE")) != null;

        var exportSignatureStampsCount = 0;
        var exportSignatureDateCount = 0;

        TaskPassport passport;
        if (!string.IsNullOrEmpty(xml))
        {
            passport = PassportHelper.ReadXml(xml);
        }
        else
        {
            passport = new TaskPassport();
        }

        if (regNumKegel != 0)
        {
            xmp.Add("RegNumKegel", regNumKegel.ToString());
        }
        
        if (regDateKegel != 0)
        {
            xmp.Add("RegDateKegel", regDateKegel.ToString());
        }

        if (regNumDateKegel != 0)
        {
            xmp.Add("RegNumDateKegel", regNumDateKegel.ToString());
        }
        
        foreach (PdfAnalizer.StampTarget s in exportTargets)
        {
            if (s.PropertyName.StartsWith("SignXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }

                if (s.Targets.Any(t => t.Page <= mainPages))
                {
                    exportSignatureStampsCount++;
                }
            }

            if (s.PropertyName.StartsWith("SignDateXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignDateXYP(passport, s, xmp, signDateKegel);
                }

                if (s.Targets.Any(t => t.Page <= mainPages))
                {
                    exportSignatureDateCount++;
                }
            }

            if (s.PropertyName.StartsWith("SignFaxXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            if (s.PropertyName.StartsWith("SignFaxSignXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            if (s.PropertyName.StartsWith("Sign_FaxXYP"))
            {
                if (s.SignerNum <= passport.SIGNERLIST.Count)
                {
                    AddSignXYP(passport, s, xmp);
                }
            }

            if (s.PropertyName == "RegNumDateXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegNumDateKegel", s, xmp, indexedKegels, regNumDateKegel != 0);
            }

            if (s.PropertyName == "BarCodeXYP")
            {
                xmp.Add(s.PropertyName, s.FirstTarget.XYP);
            }

            if (s.PropertyName == "RegNumXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegNumKegel", s, xmp, indexedKegels, regNumKegel != 0);
            }

            if (s.PropertyName == "RegDateXYP")
            {
                AddManyXYPWithKegels(s.PropertyName, "RegDateKegel", s, xmp, indexedKegels, regDateKegel != 0);
            }
        }

        // Добавляем кастомные XMP поля. Унификация c Messages и TaskParser (Z08203)
        if (passport.CustomProperties != null && passport.CustomProperties.Any())
        {
            foreach (CustomProperty cp in passport.CustomProperties)
            {
                if (!xmp.ContainsKey(cp.Name))
                {
                    xmp.Add(cp.Name, cp.Value);
                }
            }
        }

        ModifyPdf(output, pdfFormat, pdfVersion, xmp, WriteCustomProperties);
        
        return new Prepare2PdfResult(
            exportSignatureStampsCount, 
            exportSignatureDateCount, 
            exportRegNumMark, 
            exportRegDateMark, 
            exportRegNumDateMark,
            exportFacsimileMark);       
    }

    /// <summary>
    /// File-based variant. The PDF at pdf is moved aside under a GUID name in the same directory
    /// and read from there, and the rebuilt document is saved under the original name, so source
    /// and destination are never the same file. ModifyPdf deletes the moved-aside file in its
    /// finally block.
    /// </summary>
    public static Prepare2PdfResult SetPdfProperties(
        string xml, // Паспорт
        string pdf,
        int mainPages,
        PdfFormat pdfFormat,
        PdfVersion pdfVersion,
        Dictionary<string, string> xmp,
        float regNumKegel,
        float regDateKegel,
        float regNumDateKegel,
        float signDateKegel,
        Dictionary<string, float> indexedKegels = null)
    {
        // The GUID name keeps the moved-aside copy from clashing with other files in that
        // directory.
        var srcPdf = Path.Combine(Path.GetDirectoryName(pdf), Guid.NewGuid().ToString());
        File.Move(pdf, srcPdf);

        try
        {
            using (Aspose.Pdf.Document resultDoc = new Aspose.Pdf.Document())
            {
                using (Aspose.Pdf.Document srcPdfDoc = new Aspose.Pdf.Document(srcPdf))
                {
                    // Markers are searched in the already loaded source document instead of
                    // reading the file again.
                    var exportTargets = FindStamps(srcPdfDoc);
                    var exportRegNumMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGNUMSTAMP]") != null;
                    var exportRegDateMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGDATESTAMP]") != null;
                    var exportRegNumDateMark = exportTargets.FirstOrDefault(s => s.TargetText == "[REGNUMDATESTAMP]") != null;
                
                    var exportFacsimileMark = exportTargets.FirstOrDefault(s => s.TargetText.Contains("FACSIMILE")) != null;
                
                    var exportSignatureStampsCount = 0;
                    var exportSignatureDateCount = 0;

                    TaskPassport passport;
                    if (!string.IsNullOrEmpty(xml))
                    {
                        passport = PassportHelper.ReadXml(xml);
                    }
                    else
                    {
                        passport = new TaskPassport();
                    }

                    if (regNumKegel != 0)
                    {
                        xmp.Add("RegNumKegel", regNumKegel.ToString());
                    }
        
                    if (regDateKegel != 0)
                    {
                        xmp.Add("RegDateKegel", regDateKegel.ToString());
                    }

                    if (regNumDateKegel != 0)
                    {
                        xmp.Add("RegNumDateKegel", regNumDateKegel.ToString());
                    }
                
                    foreach (PdfAnalizer.StampTarget s in exportTargets)
                    {
                        if (s.PropertyName.StartsWith("SignXYP"))
                        {
                            if (s.SignerNum <= passport.SIGNERLIST.Count)
                            {
                                AddSignXYP(passport, s, xmp);
                            }

                            if (s.Targets.Any(t => t.Page <= mainPages))
                            {
                                exportSignatureStampsCount++;
                            }
                        }

                        if (s.PropertyName.StartsWith("SignDateXYP"))
                        {
                            if (s.SignerNum <= passport.SIGNERLIST.Count)
                            {
                                AddSignDateXYP(passport, s, xmp, signDateKegel);
                            }

                            if (s.Targets.Any(t => t.Page <= mainPages))
                            {
                                exportSignatureDateCount++;
                            }
                        }

                        if (s.PropertyName.StartsWith("SignFaxXYP"))
                        {
                            if (s.SignerNum <= passport.SIGNERLIST.Count)
                            {
                                AddSignXYP(passport, s, xmp);
                            }
                        }
                    
                        if (s.PropertyName.StartsWith("SignFaxSignXYP"))
                        {
                            if (s.SignerNum <= passport.SIGNERLIST.Count)
                            {
                                AddSignXYP(passport, s, xmp);
                            }
                        }

                        if (s.PropertyName.StartsWith("Sign_FaxXYP"))
                        {
                            if (s.SignerNum <= passport.SIGNERLIST.Count)
                            {
                                AddSignXYP(passport, s, xmp);
                            }
                        }

                        if (s.PropertyName == "RegNumDateXYP")
                        {
                            AddManyXYPWithKegels(s.PropertyName, "RegNumDateKegel", s, xmp, indexedKegels, regNumDateKegel != 0);
                        }

                        if (s.PropertyName == "BarCodeXYP")
                        {
                            xmp.Add(s.PropertyName, s.FirstTarget.XYP);
                        }

                        if (s.PropertyName == "RegNumXYP")
                        {
                            AddManyXYPWithKegels(s.PropertyName, "RegNumKegel", s, xmp, indexedKegels, regNumKegel != 0);
                        }

                        if (s.PropertyName == "RegDateXYP")
                        {
                            AddManyXYPWithKegels(s.PropertyName, "RegDateKegel", s, xmp, indexedKegels, regDateKegel != 0);
                        }
                    }

                    // Добавляем кастомные XMP поля. Унификация c Messages и TaskParser (Z08203)
                    if (passport.CustomProperties != null && passport.CustomProperties.Any())
                    {
                        foreach (CustomProperty cp in passport.CustomProperties)
                        {
                            if (!xmp.ContainsKey(cp.Name))
                            {
                                xmp.Add(cp.Name, cp.Value);
                            }
                        }
                    }

                    // ModifyPdf saves to pdf and deletes srcPdf whether or not the save succeeds.
                    ModifyPdf(srcPdfDoc, resultDoc, srcPdf, pdf, pdfFormat, pdfVersion, xmp, WriteCustomProperties);
        
                    return new Prepare2PdfResult(
                        exportSignatureStampsCount, 
                        exportSignatureDateCount, 
                        exportRegNumMark, 
                        exportRegDateMark, 
                        exportRegNumDateMark,
                        exportFacsimileMark);
                }
            }
        }
        catch
        {
            // The PDF goes back to its own name when the properties could not be written;
            // once ModifyPdf has run, it has removed the moved-aside copy itself.
            if (File.Exists(srcPdf))
                File.Move(srcPdf, pdf);
            // Rethrows the original exception unchanged after the restore attempt.
            throw;
        }
        
    }

    /// <summary>
    /// Writes one entry per position under "PropertyName SIGNERDUE", with " 1", " 2" and so on
    /// appended after the first. For example, SignXYP for a signer with identifier D and two
    /// positions gives "SignXYP D" and "SignXYP D 1". SignerNum is 1-based, hence the - 1. Two
    /// markers whose signers share a SIGNERDUE produce the same key, and Add then throws.
    /// </summary>
    private static void AddSignXYP(TaskPassport passport, PdfAnalizer.StampTarget s, Dictionary<string, string> xmp)
    {
        var signer = passport.SIGNERLIST[s.SignerNum - 1].SIGNERDUE;
        var prefix = s.PropertyName + " " + signer;
        for (int i = 0; i < s.Targets.Count(); i++)
        {
            string newKey = prefix + (i > 0 ? $" {i}" : null);
            xmp.Add(newKey, s.Targets[i].XYP);
        }
    }
    
    /// <summary>
    /// Works like AddSignXYP, but starts numbering after any keys this signer already has. When
    /// signDateKegel is non-zero, each position is paired with a size entry.
    /// </summary>
    private static void AddSignDateXYP(TaskPassport passport, PdfAnalizer.StampTarget s, Dictionary<string, string> xmp, float signDateKegel)
    {
        var signer = passport.SIGNERLIST[s.SignerNum - 1].SIGNERDUE;
        var prefix = s.PropertyName + " " + signer;
        // A signer's date marked by both SIGNERDATEn and SIGDTn: the second marker's positions
        // are numbered on after the first one's.
        var first = 0;
        // Finds the first free suffix. If [SIGNERDATE3] already stored "SignDateXYP D" and
        // "SignDateXYP D 1", first becomes 2, and a single [SIGDT3] position is stored as
        // "SignDateXYP D 2".
        while (xmp.ContainsKey(prefix + (first > 0 ? $" {first}" : null)))
            first++;
        for (int i = first; i < first + s.Targets.Count(); i++)
        {
            string newKey = prefix + (i > 0 ? $" {i}" : null);
            // i - first maps the running key number back to this marker's own position list, which
            // starts at 0.
            xmp.Add(newKey, s.Targets[i - first].XYP);

            // Size keys use the same suffix as their position, for example "SignDateKegel D 2",
            // and every position gets the same value.
            if (signDateKegel != 0)
            {
                newKey = "SignDateKegel " + signer;
                newKey += i > 0 ? $" {i}" : null;
                xmp.Add(newKey, signDateKegel.ToString());
            }
        }
    }

    /// <summary>
    /// Writes positions under keyPrefix, "keyPrefix 1", "keyPrefix 2" and so on, with no size
    /// entries.
    /// </summary>
    private static void AddManyXYP(string keyPrefix, PdfAnalizer.StampTarget s, Dictionary<string, string> xmp)
    {
        for (int i = 0; i < s.Targets.Count(); i++)
        {
            string newKey = keyPrefix + (i > 0 ? $" {i}" : null);
            xmp.Add(newKey, s.Targets[i].XYP);
        }
    }

    /// <summary>
    /// Writes one position entry per occurrence. For every occurrence after the first, it also
    /// copies a matching indexed size from indexedKegels into xmp. When the unindexed size is
    /// present (hasBookmarkKegel), the lookup index is shifted up by one.
    /// </summary>
    private static void AddManyXYPWithKegels(string xypKeyPrefix, string kegelKeyPrefix, PdfAnalizer.StampTarget s,
        Dictionary<string, string> xmp, Dictionary<string, float> indexedKegels, bool hasBookmarkKegel = false)
    {
        for (int i = 0; i < s.Targets.Count; i++)
        {
            string newKey = xypKeyPrefix + (i > 0 ? $" {i}" : null);
            xmp.Add(newKey, s.Targets[i].XYP);

            if (indexedKegels != null && i > 0)
            {
                // For example, with hasBookmarkKegel true and i = 1, this reads "RegNumKegel 2"
                // and writes it as "RegNumKegel 1". With hasBookmarkKegel false, i = 1 reads and
                // writes "RegNumKegel 1".
                var kegelIndex = i + (hasBookmarkKegel ? 1 : 0);
                var kegelKey = kegelKeyPrefix + " " + kegelIndex;
                // Zero and missing sizes are skipped, and an existing key is not overwritten, so
                // the first value stored under a key is kept.
                if (indexedKegels.TryGetValue(kegelKey, out var kegelValue) && kegelValue != 0)
                {
                    var unindexedKey = kegelKeyPrefix + " " + i;
                    if (!xmp.ContainsKey(unindexedKey))
                    {
                        xmp.Add(unindexedKey, kegelValue.ToString());
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Builds the full list of markers to search for: four fixed ones plus six numbered kinds for
    /// signers 1 through 49, 298 targets in all. SIGNERDATE and SIGDT share the SignDateXYP
    /// property name and differ only in marker text. After PdfAnalizer.FindStampTargets runs on
    /// these same objects, targets with no positions are dropped.
    /// </summary>
    private static PdfAnalizer.StampTarget[] FindStamps(Stream output)
    {
        List<PdfAnalizer.StampTarget> searchTargets = new List<PdfAnalizer.StampTarget>(47);

        searchTargets.Add(new PdfAnalizer.StampTarget("[REGNUMSTAMP]", "RegNumXYP"));
        searchTargets.Add(new PdfAnalizer.StampTarget("[REGDATESTAMP]", "RegDateXYP"));
        searchTargets.Add(new PdfAnalizer.StampTarget("[REGNUMDATESTAMP]", "RegNumDateXYP"));
        searchTargets.Add(new PdfAnalizer.StampTarget("[BARCODESTAMP]", "BarCodeXYP"));
        
        // i runs from 1 to 49, so a marker numbered 50 or higher is not searched for, although
        // ClearAllMarks blanks numbers up to 999.
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNERSTAMP{i}]", "SignXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNERDATE{i}]", "SignDateXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGDT{i}]", "SignDateXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNERFACSIMILE{i}]", "SignFaxXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNERFACSIMILE_SIGN{i}]", "SignFaxSignXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNER_FACSIMILE{i}]", "Sign_FaxXYP", i));
        }

        var targets = searchTargets.ToArray();
        PdfAnalizer.FindStampTargets(output, targets);

        return targets.Where(st => st.Targets.Count > 0).ToArray();
    }
    
    /// <summary>
    /// Builds the same target list as the stream overload but searches an already loaded document.
    /// </summary>
    private static PdfAnalizer.StampTarget[] FindStamps(Aspose.Pdf.Document pdf)
    {
        List<PdfAnalizer.StampTarget> searchTargets = new List<PdfAnalizer.StampTarget>(47);

        searchTargets.Add(new PdfAnalizer.StampTarget("[REGNUMSTAMP]", "RegNumXYP"));
        searchTargets.Add(new PdfAnalizer.StampTarget("[REGDATESTAMP]", "RegDateXYP"));
        searchTargets.Add(new PdfAnalizer.StampTarget("[REGNUMDATESTAMP]", "RegNumDateXYP"));
        searchTargets.Add(new PdfAnalizer.StampTarget("[BARCODESTAMP]", "BarCodeXYP"));
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNERSTAMP{i}]", "SignXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNERDATE{i}]", "SignDateXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGDT{i}]", "SignDateXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNERFACSIMILE{i}]", "SignFaxXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNERFACSIMILE_SIGN{i}]", "SignFaxSignXYP", i));
        }
        
        for (var i = 1; i < 50; i++)
        {
            searchTargets.Add(new PdfAnalizer.StampTarget($"[SIGNER_FACSIMILE{i}]", "Sign_FaxXYP", i));
        }

        var targets = searchTargets.ToArray();
        PdfAnalizer.FindStampTargets(pdf, targets);

        return targets.Where(st => st.Targets.Count > 0).ToArray();
    }

    /// <summary>
    /// Rebuilds the PDF in output as a fresh document. functionToExec fills the new document
    /// information, the source's XMP metadata is copied entry by entry, and the pages are moved
    /// across. The result then replaces output's contents and is converted to the requested format
    /// and version.
    /// </summary>
    private static void ModifyPdf(Stream output, PdfFormat pdfFormat, PdfVersion pdfVersion, Dictionary<string, string> xmp, Action<Aspose.Pdf.Document, Aspose.Pdf.Document, Dictionary<string, string>> functionToExec)
    {
        SetAsposeLicense.PdfLicense();
        output.Position = 0;

        using (var tmpOutput = new MemoryStream())
        {
            using (Aspose.Pdf.Document outputDoc = new Aspose.Pdf.Document())
            {
                // inputDoc is loaded from output and stays open until this block ends, so the
                // rebuilt PDF is saved to tmpOutput first and only then copied over output.
                using (Aspose.Pdf.Document inputDoc = new Aspose.Pdf.Document(output))
                {
                    PdfXmpMetadata existingMetadata = new PdfXmpMetadata();
                    PdfXmpMetadata newMetadata = new PdfXmpMetadata();

                    try
                    {
                        functionToExec.Invoke(inputDoc, outputDoc, xmp);

                        // Clears any XMP in the new document so the copy below starts from
                        // nothing.
                        outputDoc.RemoveMetadata();

                        existingMetadata.BindPdf(inputDoc);
                        newMetadata.BindPdf(outputDoc);

                        foreach (var pair in existingMetadata)
                        {
                            // Keys are prefixed names such as "dc:title". The part before the
                            // colon is registered with the source's namespace URI before the entry
                            // is added; a key with no colon uses the whole key as its prefix.
                            var prefix = pair.Key.Split(":")[0];
                            newMetadata.RegisterNamespaceURI(prefix, existingMetadata.GetNamespaceURIByPrefix(prefix));
                            newMetadata.Add(pair.Key, pair.Value);
                        }

                        // Pages are added only after the metadata has been copied.
                        outputDoc.Pages.Add(inputDoc.Pages);

                        outputDoc.Save(tmpOutput);

                        tmpOutput.Position = 0;

                        // Truncating before copying removes the tail of the old PDF when the new
                        // one is shorter.
                        output.SetLength(0);

                        tmpOutput.CopyTo(output);
                    }
                    finally
                    {
                        existingMetadata.Close();
                        newMetadata.Close();
                    }

                }
            }

            // Runs after both documents are disposed and works on output directly.
            PdfHelper.ConvertCollageToOtherPdfVersion(output, pdfFormat, pdfVersion);
        }
    }

    /// <summary>
    /// File-based counterpart. It builds outputDoc in the same order, converts it in memory and
    /// saves it to pdf. In finally it always deletes srcPdf, the moved-aside source, whether or not
    /// the steps succeeded.
    /// </summary>
    private static void ModifyPdf(Aspose.Pdf.Document inputDoc, Aspose.Pdf.Document outputDoc, string srcPdf, string pdf, PdfFormat pdfFormat, PdfVersion pdfVersion, Dictionary<string, string> xmp, Action<Aspose.Pdf.Document, Aspose.Pdf.Document, Dictionary<string, string>> functionToExec)
    {
       PdfXmpMetadata existingMetadata = new PdfXmpMetadata();
       PdfXmpMetadata newMetadata = new PdfXmpMetadata();

       try
       {

           functionToExec.Invoke(inputDoc, outputDoc, xmp);

           outputDoc.RemoveMetadata();

           existingMetadata.BindPdf(inputDoc);
           newMetadata.BindPdf(outputDoc);

           foreach (var pair in existingMetadata)
           {
               var prefix = pair.Key.Split(":")[0];
               newMetadata.RegisterNamespaceURI(prefix, existingMetadata.GetNamespaceURIByPrefix(prefix));
               newMetadata.Add(pair.Key, pair.Value);
           }

           outputDoc.Pages.Add(inputDoc.Pages);
               
           // Conversion runs on the in-memory document before saving, whereas the stream overload
           // converts after saving.
           PdfHelper.ConvertCollageToOtherPdfVersion(outputDoc, pdfFormat, pdfVersion, false);
               
           outputDoc.Save(pdf);
           
           // For paths containing "p2pdf_html", the saved file is reopened and, if it is not
           // PDF/A-1a, converted to it. ConvertErrorAction.Delete removes objects that cannot
           // conform, and the conversion log goes to a MemoryStream that is never read.
           if (pdf.Contains("p2pdf_html"))
           {
               using (var doc = new Aspose.Pdf.Document(pdf))
               {
                   if (doc.PdfFormat != Aspose.Pdf.PdfFormat.PDF_A_1A)
                   {
                       doc.Convert(new MemoryStream(), Aspose.Pdf.PdfFormat.PDF_A_1A, ConvertErrorAction.Delete);
                       doc.Save(pdf);
                   }
               }
           }
       }
       finally
       {
           existingMetadata.Close();
           newMetadata.Close();
           
           File.Delete(srcPdf);
       }
        
    }
    
    /// <summary>
    /// Merges xmp into the source document information, then copies every entry into the
    /// destination's information. A value containing the letter Ы is re-cased word by word,
    /// splitting on single spaces: first letter upper case, the rest lower case, so "АБВ ГДЫ"
    /// becomes "Абв Гды". One-letter words are only upper-cased.
    /// </summary>
    private static void WriteCustomProperties(Aspose.Pdf.Document inputDoc, Aspose.Pdf.Document outputDoc, Dictionary<string, string> xmp)
    {
        var info = inputDoc.Info;
        foreach (var item in xmp)
        {
            // Entries are added to inputDoc.Info, so the source document also carries them;
            // ModifyPdf later moves the source's pages into the output, but not its information.
            info.Add(item.Key, item.Value);
        }

        foreach (var item in info)
        {
            var value = item.Value;

            // The search is ordinal, so only the upper-case letter triggers re-casing; a
            // lower-case ы does not.
            if (value.IndexOf("Ы", StringComparison.Ordinal) >= 0)
            {
                var sections = value.Split(' ');
                for (var i = 0; i < sections.Length; i++)
                {
                    // Empty sections from consecutive spaces take the else branch and stay empty,
                    // so the Join keeps the original spacing. ToUpper and ToLower use the current
                    // culture.
                    if (sections[i].Length > 1)
                    {
                        sections[i] = sections[i].Substring(0, 1).ToUpper() + sections[i].Substring(1, (sections[i].Length - 1)).ToLower();
                    }
                    else
                    {
                        sections[i] = sections[i].ToUpper();
                    }
                }
                value = string.Join(" ", sections);
            }

            outputDoc.Info.Add(item.Key, value);
        }
    }
    
    /// <summary>
    /// Names are compared case-insensitively through ToUpper, and the first matching variable
    /// decides. A value that does not parse leaves result at 0 and returns false, just like a
    /// missing variable. ReadVariables ignores the return value and relies on the 0.
    /// </summary>
    private static bool TryGetVariableValue(Document document, string variableName, out float result)
    {
        foreach (var variable in document.Variables)
        {
            if (variable.Key.ToUpper() == variableName.ToUpper())
            {
                return float.TryParse(variable.Value, out result);
            }
        }
        
        result = 0;
        return false;
    }
}
