/*
 * Renders HTML to PDF in three ways: with Aspose.Html from a file path, or with Aspose.Words,
 * either by inserting the file's markup into a new document written to a stream or by loading the
 * file directly as HTML. Both file-to-file methods write to output + ".tmp" and delete an existing
 * target only when overwrite is set. They then rename the temp file into place, and on failure
 * delete it and throw a plain Exception holding the input path and the original exception text.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Briraria.Platform.Converter.Types;

using Logger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.Extensions.Logging;
using Briraria.Platform.ThirdParty.AsposeLicense;

namespace Briraria.Platform.Converter.Converters.FileToPdf
{
    public class AsposeHtmlConverter
    {
        public static void Convert(Logger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        {
            logger.LogDebug("AsposeHtmlConverter. start convertation: {inputFile}", input);
            var outputTmp = output + ".tmp";

            try
            {
                logger.LogDebug("AsposeHtmlConverter. open: {inputFile}", input);
                using var document = new Aspose.Html.HTMLDocument(input);

                logger.LogDebug("AsposeHtmlConverter. save: {inputFile}", input);
                var pdfSaveOptions = new Aspose.Html.Saving.PdfSaveOptions();
                // Only a positive value sets JpegQuality, so 40 sets quality 40. A value of 0 or
                // less keeps the library default.
                if (pdfExportOptimize > 0)
                {
                    pdfSaveOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
                }

                Aspose.Html.Converters.Converter.ConvertHTML(document, pdfSaveOptions, outputTmp);

                // The existing target is removed only with overwrite. Otherwise File.Move throws
                // and the catch deletes the temp file.
                if (overwrite && File.Exists(output))
                    File.Delete(output);

                File.Move(outputTmp, output);


                logger.LogDebug("AsposeHtmlConverter. end convertation: {inputFile} -> {outputFile} ", input, output);
            }
            catch (Exception ex)
            {
                File.Delete(outputTmp);
                throw new Exception($"Ошибка конвертации AsposeHtmlConverter: {input}; {ex}");
            }
        }


        public static void Convert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        {
            // Takes the Words license because this overload builds the PDF with Aspose.Words, not
            // Aspose.Html.
            SetAsposeLicense.WordsLicense();

            using (var tmpStream = new MemoryStream())
            {
                tmpStream.Position = 0;
                var document = new Aspose.Words.Document();
                // Removes the default section and its content, then puts back the one empty section
                // the builder needs, so the document holds only the inserted HTML content.
                document.RemoveAllChildren();
                document.EnsureMinimum();

                var builder = new Aspose.Words.DocumentBuilder(document);
                // File.ReadAllText loads the whole file, taking its encoding from a byte-order
                // mark or else UTF-8. The markup goes into the single empty section prepared
                // above.
                builder.InsertHtml(File.ReadAllText(input));

                Aspose.Words.Saving.PdfSaveOptions saveOptions = new Aspose.Words.Saving.PdfSaveOptions();
                if (pdfExportOptimize > 0)
                {
                    saveOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
                }

                document.Save(tmpStream, saveOptions);
                tmpStream.Position = 0;

                tmpStream.CopyTo(outputStream);
            }
        }


        public static void ConvertByWord(Logger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        {
            logger.LogDebug("AsposeHtmlConverter. start convertation: {inputFile}", input);
            var outputTmp = output + ".tmp";

            try
            {
                // Load the HTML document including resources like images, CSS, scripts, etc.
                Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
                // Forces HTML parsing whatever the file's extension is.
                loadOptions.LoadFormat = Aspose.Words.LoadFormat.Html;

                var doc = new Aspose.Words.Document(input, loadOptions);

                Aspose.Words.Saving.PdfSaveOptions saveOptions = new Aspose.Words.Saving.PdfSaveOptions()
                {
                    OptimizeOutput = true,
                };

                doc.Save(outputTmp, saveOptions);

                if (overwrite && File.Exists(output))
                    File.Delete(output);

                File.Move(outputTmp, output);

                logger.LogDebug("AsposeHtmlConverter. end convertation: {inputFile} -> {outputFile} ", input, output);
            }
            catch (Exception ex)
            {
                // The original exception survives only as text in the message, not as
                // InnerException.
                File.Delete(outputTmp);
                throw new Exception($"Ошибка конвертации AsposeHtmlConverter: {input}; {ex}");
            }
        }
    }
}
