/*
 * Runs a conversion task from a TaskContainer: it checks the input and output paths, decides which
 * outputs to produce and hands off to one of two Prepare2 overloads. Both overloads load the input
 * into an Aspose.Words Document and build one PdfSaveOptions. They pass the document to
 * Prepare2Docx.Run and then, when a PDF target remains, to Prepare2Pdf.Run. The flags from both
 * runs decide whether an empty ".woss" file is written beside the PDF target. The stream overload
 * writes results into a caller's stream, while the logged overload writes temp files and moves
 * them onto the target paths.
 */
using Briraria.Platform.Converter.Converters.FileToPdf;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Briraria.Platform.Converter.Types;

#region Usings File
using Logger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Aspose.Words;
using Aspose.Words.Saving;
using Briraria.Platform.ThirdParty;
using System.Xml.Serialization;

#endregion

namespace Briraria.Platform.Converter.Converters.TaskToPdf
{
    public class TaskConverter
	{

        /// <summary>
        /// Returns silently when there is no input file or no output path of either kind, and
        /// nothing is written to output. task.AttachFiles and task.ClearMarkPdfFiles must be
        /// non-null because their Count is read below.
        /// </summary>
        public static void Convert(TaskContainer task, Stream output, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        {
            if (string.IsNullOrWhiteSpace(task.Input.InputFile))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(task.Output.OutputPdfFile)
                && string.IsNullOrWhiteSpace(task.Output.OutputDocxFile))
            {
                return;
            }

            // Sets ru-RU as both the culture and the UI culture of the calling thread. The setting
            // stays on that thread after this method returns.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

            string inputPath = task.Input.InputFile;
            string inputXmlPath = task.Input.InputXmlPassport;
            string outputDocxPath = task.Output.OutputDocxFile;
            string outputPath = task.Output.OutputPdfFile;
            List<string> attachments = task.AttachFiles;
            List<string> clearMarks = task.ClearMarkPdfFiles;

            // Routing applies only with no attachments and no clear marks. outputPath is dropped
            // unless its extension is .pdf in any letter case, and a docx path ending in .pdf
            // takes over as the PDF target. Example: OutputPdfFile "a.txt" and OutputDocxFile
            // "b.PDF" give outputPath "b.PDF" and no docx path.
            if (task.AttachFiles.Count == 0 && task.ClearMarkPdfFiles.Count == 0)
            {
                if (string.IsNullOrEmpty(outputPath) || Path.GetExtension(outputPath).ToUpper() != ".PDF")
                {
                    outputPath = null;
                }

                if (!string.IsNullOrEmpty(outputDocxPath) && Path.GetExtension(outputDocxPath).ToUpper() == ".PDF")
                {
                    outputPath = outputDocxPath;
                    outputDocxPath = null;
                }

                // Null lists are passed because both are empty anyway. Memory optimization is off
                // and no temp folder is given.
                Prepare2(inputPath, output, inputXmlPath, outputDocxPath, outputPath, null, null, pdfFormat, pdfVersion, pdfExportOptimize, false, null);
            }
            else
            {
                // With attachments or clear marks, both paths pass through unchanged, whatever
                // their extensions.
                Prepare2(inputPath, output, inputXmlPath, outputDocxPath, outputPath, attachments, clearMarks, pdfFormat, pdfVersion, pdfExportOptimize, false, null);
            }
        }


        public static void Convert(Logger logger, TaskContainer task, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
        {
            // Delegates to the full overload with memory optimization off and no temp folder.
            Convert(logger, task, overwrite, pdfFormat, pdfVersion, pdfExportOptimize, false, null);
        }


        /// <summary>
        /// Runs the same checks and routing as the stream overload, but logs missing paths as
        /// errors before returning and writes outputs to disk through the logged Prepare2. It does
        /// not change the thread culture.
        /// </summary>
        public static void Convert(Logger logger, TaskContainer task, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize, bool useMemoryOptimization, string tempFolderForMemory)
        {
            logger.LogDebug("TaskConverter. Начата конвертация задачи файла: {file}", task.Input.InputFile);
            try
            {
                if (string.IsNullOrWhiteSpace(task.Input.InputFile))
                {
                    logger.LogError("TaskConverter. Не указан входной файл");
                    return;
                }

                if (string.IsNullOrWhiteSpace(task.Output.OutputPdfFile)
                    && string.IsNullOrWhiteSpace(task.Output.OutputDocxFile))
                {
                    logger.LogError("TaskConverter. Не указан выходной файл");
                    return;
                }

                string inputPath = task.Input.InputFile;
                string inputXmlPath = task.Input.InputXmlPassport;
                string outputDocxPath = task.Output.OutputDocxFile;
                string outputPath = task.Output.OutputPdfFile;
                List<string> attachments = task.AttachFiles;
                List<string> clearMarks = task.ClearMarkPdfFiles;

                logger.LogDebug("TaskConverter. inputPath     : {inputFilePath}\n" +
                                "inputXmlPath  : {inputXmlPath}\n" +
                                "outputDocxPath: {outputDocxPath}\n" +
                                "outputPath    : {outputPath}",
                                inputPath, inputXmlPath, outputDocxPath, outputPath);
                foreach (string attachment in attachments)
                {
                    logger.LogDebug("TaskConverter.     attachment    :{attachmentFile}", attachment);
                }
                foreach (string item in clearMarks)
                {
                    logger.LogDebug("TaskConverter.     clear mark    :{clearmarkFile}", item);
                }

                if (task.AttachFiles.Count == 0 && task.ClearMarkPdfFiles.Count == 0)
                {
                    if (string.IsNullOrEmpty(outputPath) || Path.GetExtension(outputPath).ToUpper() != ".PDF")
                    {
                        outputPath = null;
                    }

                    if (!string.IsNullOrEmpty(outputDocxPath) && Path.GetExtension(outputDocxPath).ToUpper() == ".PDF")
                    {
                        outputPath = outputDocxPath;
                        outputDocxPath = null;
                    }

                    Prepare2(logger, inputPath, inputXmlPath, outputDocxPath, outputPath, null, null,
                             pdfFormat, pdfVersion, pdfExportOptimize, useMemoryOptimization, tempFolderForMemory, overwrite);
                }
                else
                {
                    Prepare2(logger, inputPath, inputXmlPath, outputDocxPath, outputPath, attachments, clearMarks,
                             pdfFormat, pdfVersion, pdfExportOptimize, useMemoryOptimization, tempFolderForMemory, overwrite);
                }
                logger.LogDebug("TaskConverter. Конвертация завершена в void Convert, файл: {file}", task.Input.InputFile);
            }
            catch (Exception ex)
            {
                // Logs the failure against the task's input file, then throw; passes the original
                // exception and its stack trace to the caller.
                logger.LogError(ex, "TaskConverter. Ошибка конвертации в void Convert, файл: {file}", task.Input.InputFile);
                throw; // добавляю, чтоб было понятно в каком случае мы имеем ошибку выполнения!
            }
        }

        /// <summary>
        /// Prefixes the file name rather than changing the extension, so the temp file keeps its
        /// extension and stays in the same folder. Example: "out/doc.pdf" gives "out/tmpdoc.pdf",
        /// and a bare "doc.pdf" gives "tmpdoc.pdf" because the directory part is empty.
        /// </summary>
        static string AppendTmpToFileName(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(fileName), "tmp" + Path.GetFileName(fileName));
        }


        /// <summary>
        /// output must support setting Position and SetLength, since both are used between the two
        /// runs.
        /// </summary>
        static void Prepare2(string input, Stream output,
                               string inputXmlPath, string outputDocxPath, string outputPath,
                               List<string> attachments, List<string> clearMarks,
                               PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize, bool useMemoryOptimization, string tempFolderForMemory)
        {
            SetAsposeLicense.WordsLicense();

            var doc = new Document(input);

            PdfSaveOptions saveOptions = new PdfSaveOptions();
            // Any nonzero value switches images to JPEG. A negative value becomes quality 20, a
            // positive one is used as is, and 0 keeps the default compression. Example: -5 gives
            // JPEG at 20, and 75 gives JPEG at 75.
            if (pdfExportOptimize != 0)
            {
                saveOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
                saveOptions.ImageCompression = PdfImageCompression.Jpeg;
            }

            saveOptions.MemoryOptimization = useMemoryOptimization;
            // The temp folder is applied only when it names an existing directory; otherwise it is
            // ignored without error.
            if (!string.IsNullOrEmpty(tempFolderForMemory) && Directory.Exists(tempFolderForMemory))
            {
                saveOptions.TempFolder = tempFolderForMemory;
            }

            // Редактирование документа
            Prepare2DocxResult prepare2DocxResult = Prepare2Docx.Run(doc, inputXmlPath, output, saveOptions);
            // Rewinds after the docx run so the stream reads from the start when no PDF pass
            // follows.
            output.Position = 0;

            if (!string.IsNullOrEmpty(outputPath))
            {
                // Truncates whatever the docx run wrote, so with a PDF target the stream ends up
                // holding only the PDF. The same doc instance is passed, so any edits the docx run
                // made carry into this run.
                output.SetLength(0);
                Prepare2PdfResult prepare2PdfResult = Prepare2Pdf.Run(doc, inputXmlPath, output, attachments, clearMarks, pdfFormat, pdfVersion, pdfExportOptimize);
                output.Position = 0;

                // A registration stamp counts as present in three cases: either run reports both a
                // number stamp and a date stamp, a combined number-and-date stamp, or a number
                // stamp plus a nonzero signing-date count. Example: docx RegNumStamp true, no date
                // flags and SignDateCount 2 gives true through the last clause.
                bool isRegStampPresented = ((prepare2DocxResult.RegNumStamp || prepare2PdfResult.RegNumStamp) &&
                                               (prepare2DocxResult.RegDateStamp || prepare2PdfResult.RegDateStamp)) ||
                                              (prepare2DocxResult.RegNumDateStamp || prepare2PdfResult.RegNumDateStamp) ||
                                              ((prepare2DocxResult.RegNumStamp || prepare2PdfResult.RegNumStamp) &&
                                               prepare2PdfResult.SignDateCount != 0);
                var facsimileSignPresented = prepare2DocxResult.FacsimileSign || prepare2PdfResult.FacsimileSign;
                // The marker is skipped only when a registration stamp is present and at least one
                // signer source exists: a signers-list stamp, a signers-dates stamp, a nonzero
                // signature count or a facsimile. Example: a stamp is present, but SignCount is 0
                // and every other flag is false, so the marker is written.
                if (!((prepare2DocxResult.ListSignersStamps || prepare2DocxResult.ListSignersStampsDates ||
                     prepare2PdfResult.SignCount != 0 || facsimileSignPresented) &&
                    isRegStampPresented))
                {
                    // The marker is an empty file beside the PDF target with its extension
                    // replaced, so "out/doc.pdf" gives "out/doc.woss". It is written to disk even
                    // though this overload's PDF goes to a stream.
                    File.WriteAllBytes(Path.ChangeExtension(outputPath, ".woss"), new byte[] { });
                }
            }
        }


        static void Prepare2(Logger logger, string inputPath, string inputXmlPath, string outputDocxPath, string outputPath,
                             List<string> attachments, List<string> clearMarks,
                             PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize, bool useMemoryOptimization, string tempFolderForMemory, bool overwrite)
        {
            logger.LogDebug("TaskConverter. Загружаем документ в void Prepare2: {loadedFile}", inputPath);
            Document doc = new Document(inputPath);

            PdfSaveOptions saveOptions = new PdfSaveOptions();
            if (pdfExportOptimize != 0)
            {
                saveOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
                saveOptions.ImageCompression = PdfImageCompression.Jpeg;
            }

            saveOptions.MemoryOptimization = useMemoryOptimization;
            if (!string.IsNullOrEmpty(tempFolderForMemory) && Directory.Exists(tempFolderForMemory))
            {
                saveOptions.TempFolder = tempFolderForMemory;
            }

            // Редактирование документа
            var fileTmp = string.IsNullOrEmpty(outputDocxPath) ? null : AppendTmpToFileName(outputDocxPath);
            logger.LogDebug("TaskConverter. Преобразовываем документ {inputFile} в {templateFile} по xml-файлу {xmlFile}", inputPath, fileTmp, inputXmlPath);
            // With no docx target, fileTmp is null and Prepare2Docx.Run receives a null path.
            // Otherwise it gets the tmp-prefixed name in the docx folder, which is moved into
            // place below.
            Prepare2DocxResult prepare2DocxResult = Prepare2Docx.Run(doc, inputXmlPath, fileTmp, saveOptions);
            if (!string.IsNullOrEmpty(outputDocxPath))
            {
                logger.LogDebug("TaskConverter. Перемещаем файл {templateFile} в {outputFile} ", fileTmp, outputDocxPath);
                // Without overwrite, File.Move throws if outputDocxPath already exists; the Delete
                // that follows finds nothing left to remove, since the move already took the file.
                File.Move(fileTmp, outputDocxPath, overwrite);
                logger.LogDebug("TaskConverter. Удаляем файл {templateFile}", fileTmp);
                File.Delete(fileTmp);
            }

            if (!string.IsNullOrEmpty(outputPath))
            {
                var fileTmpPdf = AppendTmpToFileName(outputPath);
                logger.LogDebug("TaskConverter. Конвертируем документ в pdf-файл {templatePdfFile} ", fileTmpPdf);
                // This overload hands saveOptions to the PDF run, so the JPEG, memory and
                // temp-folder settings reach it. The PDF goes to the tmp-prefixed name first and
                // is moved only after the marker check.
                Prepare2PdfResult prepare2PdfResult = Prepare2Pdf.Run(doc, inputXmlPath, fileTmpPdf, attachments, clearMarks, pdfFormat, pdfVersion, saveOptions);
                bool isRegStampPresented = ((prepare2DocxResult.RegNumStamp || prepare2PdfResult.RegNumStamp) &&
                                               (prepare2DocxResult.RegDateStamp || prepare2PdfResult.RegDateStamp)) ||
                                              (prepare2DocxResult.RegNumDateStamp || prepare2PdfResult.RegNumDateStamp) ||
                                              ((prepare2DocxResult.RegNumStamp || prepare2PdfResult.RegNumStamp) &&
                                               prepare2PdfResult.SignDateCount != 0);
                var facsimileSignPresented = prepare2DocxResult.FacsimileSign || prepare2PdfResult.FacsimileSign;
                if (!((prepare2DocxResult.ListSignersStamps || prepare2DocxResult.ListSignersStampsDates ||
                     prepare2PdfResult.SignCount != 0 || facsimileSignPresented) &&
                    isRegStampPresented))
                {
                    // File.WriteAllBytes replaces an existing marker, and the marker is written
                    // before the move below is attempted.
                    File.WriteAllBytes(Path.ChangeExtension(outputPath, ".woss"), new byte[] { });
                }

                logger.LogDebug("TaskConverter. Перемещаем файл {templatePdfFile} в {outputFile} ", fileTmpPdf, outputPath);
                // Without overwrite, throws if outputPath already exists.
                File.Move(fileTmpPdf, outputPath, overwrite);

                logger.LogDebug("TaskConverter. Удаляем файл {templateFile}", fileTmpPdf);
                File.Delete(fileTmpPdf);
            }
        }
	}
}
