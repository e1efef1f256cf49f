/*
 * Converts a presentation to PDF with Aspose.Slides, either from a path to an output file or into
 * a stream. The file overload saves to output plus ".tmp" and moves it onto output only after
 * saving succeeds. The stream overloads render into a MemoryStream first and copy it out from
 * position 0. All overloads share the option rules: a positive pdfExportOptimize sets the JPEG
 * quality and PdfA selects PDF/A-1a compliance.
 */
using Aspose.Slides;
using Aspose.Slides.Export;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Converter.Converters.FileToPdf
{
	public class AsposePowerPointConverter
	{
		public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			logger.LogDebug("AsposePowerPointConverter. start convertation: {inputFile}", [input]);

			string outputTmp = output + ".tmp";

			try
			{
				logger.LogDebug("AsposePowerPointConverter. open: {inputFile}", [input]);

				using var presentation = new Presentation(input);

				logger.LogDebug("AsposePowerPointConverter. save : {inputFile}", [input]);

				var pdfOptions = new PdfOptions();

				// Zero or negative values leave the library's default JPEG quality.
				if (pdfExportOptimize > 0)
				{
					pdfOptions.JpegQuality = (byte)(pdfExportOptimize <= 0 ? 20 : pdfExportOptimize);
				}

				if (pdfFormat == PdfFormat.PdfA)
				{
					pdfOptions.Compliance = PdfCompliance.PdfA1a;
				}

				presentation.Save(outputTmp, SaveFormat.Pdf, pdfOptions);

				// Without overwrite an existing output makes File.Move throw, and the catch then
				// deletes the temporary file and rethrows a wrapped error.
				if (overwrite && File.Exists(output))
				{
					File.Delete(output);
				}

				File.Move(outputTmp, output);

				logger.LogDebug("AsposePowerPointConverter. end convertation: {inputFile} -> {outputFile} ", input, output);
			}
			catch (Exception ex)
			{
				File.Delete(outputTmp);

				throw new Exception($"Ошибка конвертации AsposePowerPointConverter: {input}; {ex}");
			}
		}

		public static void Convert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			SetAsposeLicense.SlidesLicense();

			using (var tempStream = new MemoryStream())
			{
				tempStream.Position = 0;

				using var presentation = new Presentation(input);

				var pdfOptions = new PdfOptions();

				if (pdfExportOptimize > 0)
				{
					pdfOptions.JpegQuality = (byte)(pdfExportOptimize <= 0 ? 20 : pdfExportOptimize);
				}

				if (pdfFormat == PdfFormat.PdfA)
				{
					pdfOptions.Compliance = PdfCompliance.PdfA1a;
				}

				tempStream.SetLength(0);

				presentation.Save(tempStream, SaveFormat.Pdf, pdfOptions);

				tempStream.Position = 0;

				// A null outputStream just discards the rendered PDF.
				if (outputStream != null)
					tempStream.CopyTo(outputStream);
			}
		}

		public static void Convert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			SetAsposeLicense.SlidesLicense();

			using (var tempStream = new MemoryStream())
			{
				inputStream.CopyTo(tempStream);

				tempStream.Position = 0;

				using var presentation = new Presentation(tempStream);

				var pdfOptions = new PdfOptions();

				if (pdfExportOptimize > 0)
				{
					pdfOptions.JpegQuality = (byte)(pdfExportOptimize <= 0 ? 20 : pdfExportOptimize);
				}

				if (pdfFormat == PdfFormat.PdfA)
				{
					pdfOptions.Compliance = PdfCompliance.PdfA1a;
				}

				// The buffer still holds the copied input; truncating drops those bytes and moves
				// the position back to 0, so the PDF fills the buffer alone instead of mixing with
				// the source.
				tempStream.SetLength(0);

				presentation.Save(tempStream, SaveFormat.Pdf, pdfOptions);

				tempStream.Position = 0;

				tempStream.CopyTo(outputStream);
			}
		}
	}
}
