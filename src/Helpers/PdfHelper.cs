/*
 * Maps between the project's PdfVersion enum, version strings and Aspose.Pdf formats, and rewrites
 * a PDF as PDF/A, to a requested version, or both. The core overload works on a loaded Aspose.Pdf
 * Document in two steps: an optional PDF/A-1a conversion, then a version conversion when the
 * document's version differs from the target. A failed step throws with the captured conversion
 * log. The other overloads wrap the core for a stream, for a document saved into a stream, and for
 * a file.
 */
using Aspose.Pdf;
using Briraria.Platform.Converter.Localization;
using Briraria.Platform.Converter.Types;
using PdfFormat = Briraria.Platform.Converter.Types.PdfFormat;

namespace Briraria.Platform.Converter.Helpers;

public static class PdfHelper
{
    /// <summary>
    /// Any PdfVersion without its own case falls back to PDF 1.4.
    /// </summary>
    public static Aspose.Pdf.PdfFormat GetAsposePdfVersion(PdfVersion pdfVersion)
    {
        return pdfVersion switch
        {
            PdfVersion.v_1_4 => Aspose.Pdf.PdfFormat.v_1_4,
            PdfVersion.v_1_5 => Aspose.Pdf.PdfFormat.v_1_5,
            PdfVersion.v_1_6 => Aspose.Pdf.PdfFormat.v_1_6,
            PdfVersion.v_1_7 => Aspose.Pdf.PdfFormat.v_1_7,
            PdfVersion.v_2_0 => Aspose.Pdf.PdfFormat.v_2_0,
            _ => Aspose.Pdf.PdfFormat.v_1_4
        };
    }

    /// <summary>
    /// Only an exact string matches a case, so anything else, such as "1.3" or " 1.7", is read as
    /// 1.4.
    /// </summary>
    public static PdfVersion GetPdfVersion(string version)
    {
        return version switch
        {
            "1.4" => PdfVersion.v_1_4,
            "1.5" => PdfVersion.v_1_5,
            "1.6" => PdfVersion.v_1_6,
            "1.7" => PdfVersion.v_1_7,
            "2.0" => PdfVersion.v_2_0,
            _ => PdfVersion.v_1_4
        };
    }


    /// <summary>
    ///     Метод Конвертирует PDF к PDF/A и PDF правильной версии
    /// </summary>
    public static void ConvertCollageToOtherPdfVersion(Document pdfDocument, PdfFormat pdfFormat, PdfVersion pdfVersion,
        bool validate = true)
    {
        // One log stream collects messages from both conversion steps and is read back only to
        // build an exception message.
        using (var logStream = new MemoryStream())
        {
            var success = true;
            if (pdfFormat == PdfFormat.PdfA)
            {
                var opts = new PdfFormatConversionOptions(Aspose.Pdf.PdfFormat.PDF_A_1A)
                    {ErrorAction = ConvertErrorAction.Delete, LogStream = logStream};
                // When validate is false, success stays true and default font substitution stays
                // off. It is switched on only after a validation that failed.
                if (validate)
                    success = pdfDocument.Validate(opts);
                if (!success)
                    opts.FontEmbeddingOptions.UseDefaultSubstitution = true;
                success = pdfDocument.Convert(opts);
                if (!success)
                {
                    // Convert leaves the log stream's position at its end, so the stream is
                    // rewound before it is read.
                    logStream.Position = 0;
                    using (var reader = new StreamReader(logStream))
                    {
                        var log = reader.ReadToEnd();
                        throw new InvalidOperationException(ConverterLocalization.PdfToPdfAConvertError +
                                                            Environment.NewLine +
                                                            log);
                    }
                }
            }

            // The comparison goes through GetPdfVersion, so a document reporting "1.3" counts as
            // 1.4, and with a 1.4 target no conversion runs.
            if (GetPdfVersion(pdfDocument.Version) != pdfVersion)
            {
                // This step reuses the same log. Because the log is read from the start, the
                // exception message can also include entries from the PDF/A step.
                success = pdfDocument.Convert(logStream, GetAsposePdfVersion(pdfVersion), ConvertErrorAction.Delete);
                if (!success)
                {
                    logStream.Position = 0;
                    using (var reader = new StreamReader(logStream))
                    {
                        var log = reader.ReadToEnd();
                        throw new InvalidOperationException(ConverterLocalization.PdfToVersionConvertError +
                                                            pdfVersion.ToString() + Environment.NewLine +
                                                            log);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects a readable, writable and seekable stream holding a PDF. The result is saved into a
    /// separate buffer first; output is then truncated and refilled, so no bytes of a longer
    /// original remain, and output ends at position 0.
    /// </summary>
    public static void ConvertCollageToOtherPdfVersion(this Stream output, PdfFormat pdfFormat, PdfVersion pdfVersion)
    {
        using (var ms = new MemoryStream())
        {
            output.Position = 0;
            using var pdfDocument = new Document(output);
            ConvertCollageToOtherPdfVersion(pdfDocument, pdfFormat, pdfVersion);
            pdfDocument.Save(ms);
            ms.Position = 0;
            output.SetLength(0);
            ms.CopyTo(output);
            output.Position = 0;
        }
    }

    /// <summary>
    /// Writes the converted document from the start of output, then rewinds output for the reader.
    /// </summary>
    public static void ConvertCollageToOtherPdfVersion(Document pdfDocument, Stream output,
        PdfFormat pdfFormat, PdfVersion pdfVersion)
    {
        ConvertCollageToOtherPdfVersion(pdfDocument, pdfFormat, pdfVersion);
        output.Position = 0;
        pdfDocument.Save(output);
        output.Position = 0;
    }

    /// <summary>
    ///     Метод Конвертирует PDF к PDF/A и PDF правильной версии
    /// </summary>
    public static void ConvertCollageToOtherPdfVersion(this string pdfFile, PdfFormat pdfFormat, PdfVersion pdfVersion)
    {
        // Loads, converts and saves back to the same path, replacing the original file.
        using (var pdfDocument = new Document(pdfFile))
        {
            ConvertCollageToOtherPdfVersion(pdfDocument, pdfFormat, pdfVersion);
            pdfDocument.Save(pdfFile);
        }
    }
}
