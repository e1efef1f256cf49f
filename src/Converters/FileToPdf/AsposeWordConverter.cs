/*
 * Converts a word-processing document to PDF with Aspose.Words. The file overload saves to output
 * plus ".tmp", deletes an existing output first when overwrite is set, and then moves the temp
 * file into place. The stream overloads save into a MemoryStream and copy it to outputStream from
 * position 0. A positive pdfExportOptimize switches images to JPEG at that quality, and PdfA
 * selects PDF/A-1a.
 */
using Aspose.Words;
using Aspose.Words.Saving;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf
{
	public class AsposeWordConverter
	{
		public static void Convert(ILogger logger,
			string input,
			string output,
			bool overwrite,
			PdfFormat pdfFormat,
			PdfVersion pdfVersion,
			int pdfExportOptimize,
			bool useMemoryOptimization,
			string tempFolderForMemory)
		{
			logger.LogDebug("AsposeWordConverter. start convertation: {inputFile}", [input]);

			string outputTmp = output + ".tmp";

			try
			{
				logger.LogDebug("AsposeWordConverter. open: {inputFile}", [input]);

				var doc = new Document(input);

				logger.LogDebug("AsposeWordConverter. save: {inputFile}", [input]);

				var pdfSaveOptions = new PdfSaveOptions();

				// Memory optimization and the temp folder are set only in this overload; the
				// stream overloads keep the library defaults.
				pdfSaveOptions.MemoryOptimization = useMemoryOptimization;

				// An empty or nonexistent folder leaves TempFolder at its default instead of
				// failing the save.
				if (!string.IsNullOrEmpty(tempFolderForMemory) && Directory.Exists(tempFolderForMemory))
				{
					pdfSaveOptions.TempFolder = tempFolderForMemory;
				}

				if (pdfExportOptimize > 0)
				{
					pdfSaveOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
					pdfSaveOptions.ImageCompression = PdfImageCompression.Jpeg;
				}

				if (pdfFormat == PdfFormat.PdfA)
				{
					pdfSaveOptions.Compliance = PdfCompliance.PdfA1a;
				}

				doc.Save(outputTmp, pdfSaveOptions);

				if (overwrite && File.Exists(output))
				{
					File.Delete(output);
				}

				// If output exists and overwrite is false, File.Move throws and the catch deletes
				// the temp file before rethrowing.
				File.Move(outputTmp, output);

				logger.LogDebug("AsposeWordConverter. end convertation: {inputFile} -> {outputFile} ", input, output);
			}
			catch (Exception ex)
			{
				File.Delete(outputTmp);

				// The caught exception's full text goes into the message; it is not attached as
				// InnerException.
				throw new Exception($"Ошибка конвертации AsposeWordConverter: {input}; {ex}");
			}
		}

		public static void Convert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			SetAsposeLicense.WordsLicense();

			using (var tempStream = new MemoryStream())
			{
				tempStream.Position = 0;

				var doc = new Document(input);

				var pdfSaveOptions = new PdfSaveOptions();

				if (pdfExportOptimize > 0)
				{
					pdfSaveOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
					pdfSaveOptions.ImageCompression = PdfImageCompression.Jpeg;
				}

				if (pdfFormat == PdfFormat.PdfA)
				{
					pdfSaveOptions.Compliance = PdfCompliance.PdfA1a;
				}

				doc.Save(tempStream, pdfSaveOptions);

				tempStream.Position = 0;

				tempStream.CopyTo(outputStream);
			}
		}

		public static void Convert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			SetAsposeLicense.WordsLicense();

			using (var tempStream = new MemoryStream())
			{
				inputStream.CopyTo(tempStream);

				tempStream.Position = 0;

				var doc = new Document(tempStream);

				var pdfSaveOptions = new PdfSaveOptions();

				if (pdfExportOptimize > 0)
				{
					pdfSaveOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
					pdfSaveOptions.ImageCompression = PdfImageCompression.Jpeg;
				}

				if (pdfFormat == PdfFormat.PdfA)
				{
					pdfSaveOptions.Compliance = PdfCompliance.PdfA1a;
				}

				// Truncating the buffer discards the copied input and resets the position to 0, so
				// the PDF replaces the source bytes instead of being written into them.
				tempStream.SetLength(0);

				doc.Save(tempStream, pdfSaveOptions);

				tempStream.Position = 0;

				tempStream.CopyTo(outputStream);
			}
		}
	}
}
