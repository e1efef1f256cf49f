/*
 * Converts a raster image file or stream to PDF with Aspose.Imaging. The path-based Convert picks
 * the TIFF or single-image route by extension. That route writes its PDF through a per-call
 * temporary directory to output plus ".tmp", and only then is the file moved onto output, so
 * output is never half-written. Both routes fit the image into a fixed portrait or landscape page
 * size, and multi-frame TIFFs are built page by page with Aspose.Pdf merging. The stream overloads
 * skip the fitting and the temp files, saving the whole image once into memory before copying it
 * out.
 */
using Aspose.Imaging;
using Aspose.Imaging.FileFormats.Pdf;
using Aspose.Imaging.FileFormats.Tiff;
using Aspose.Imaging.ImageOptions;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Microsoft.Extensions.Logging;
using Document = Aspose.Pdf.Document;

namespace Briraria.Platform.Converter.Converters.FileToPdf
{
	public class AsposeImageConverter
	{
		public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			logger.LogDebug("AsposeImageConverter. start conversion: {inputFile}", [input]);

			// Conversion writes here first; the move further down replaces output only after the
			// PDF is complete.
			string tempOutput = output + ".tmp";

			// A fresh GUID-named folder per call keeps the page1.pdf, page2.pdf names of
			// concurrent conversions apart.
			string tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

			try
			{
				logger.LogDebug("AsposeImageConverter. open: {inputFile}", [input]);

				Directory.CreateDirectory(tempDirectory);

				string extension = Path.GetExtension(input).ToLower();

				// Only the extension decides the route: "scan.TIF" is lowercased and goes the
				// multi-page way, while TIFF data under another extension takes the single-image
				// path.
				if (extension == ".tiff" || extension == ".tif")
				{
					ConvertMultiPageTiff(input, tempOutput, pdfFormat, pdfExportOptimize, tempDirectory);
				}
				else
				{
					ConvertSinglePageImage(input, tempOutput, pdfFormat, pdfExportOptimize, tempDirectory);
				}

				// Without overwrite an existing output stays, File.Move then throws, and the catch
				// below removes the temporary file and rethrows.
				if (overwrite && File.Exists(output))
				{
					File.Delete(output);
				}

				File.Move(tempOutput, output);

				logger.LogDebug("AsposeImageConverter. end conversion: {inputFile} -> {outputFile} ", input, output);
			}
			catch (Exception ex)
			{
				logger.LogError("Ошибка конвертации: " + ex.Message);

				DeleteTemporaryFiles(tempDirectory);
				File.Delete(tempOutput);

				// The caught exception is folded into the message text through ToString rather
				// than kept as InnerException.
				throw new Exception($"Ошибка конвертации AsposeImageConverter: {input}; {ex}");
			}
			finally
			{
				DeleteTemporaryFiles(tempDirectory);
			}
		}

		private static void ConvertMultiPageTiff(string input, string outputTmp, PdfFormat pdfFormat, int pdfExportOptimize, string tempDirectory)
		{
			using var tiffImage = (TiffImage)Image.Load(input);

			var pdfOptions = new PdfOptions();

			var pdfCoreOptions = new PdfCoreOptions();

			// pdfExportOptimize selects compression: 0 keeps the library defaults, a positive
			// value is the JPEG quality as given, and any negative value means quality 20.
			if (pdfExportOptimize != 0)
			{
				pdfCoreOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
				pdfCoreOptions.Compression = PdfImageCompressionOptions.Jpeg;
			}

			if (pdfFormat == PdfFormat.PdfA)
			{
				pdfCoreOptions.PdfCompliance = PdfComplianceVersion.PdfA1a;
			}

			pdfOptions.PdfCoreOptions = pdfCoreOptions;

			var portraitSize = new SizeF(595, 842);
			var landscapeSize = new SizeF(842, 595);

			for (int i = 0; i < tiffImage.Frames.Length; i++)
			{
				using var frame = tiffImage.Frames[i];

				// Each frame picks its own orientation, so one TIFF may mix portrait and landscape
				// pages; a square frame counts as portrait.
				var targetSize = (frame.Width > frame.Height) ? landscapeSize : portraitSize;

				float widthRatio = targetSize.Width / frame.Width;
				float heightRatio = targetSize.Height / frame.Height;
				// The smaller ratio fits the frame inside the page while keeping its aspect ratio,
				// and small frames are enlarged too. Example: a 300x200 frame gets the 842x595
				// page, ratios 2.807 and 2.975, scale 2.807, and is resized to 842x561 after
				// truncation to int.
				float scaleFactor = Math.Min(widthRatio, heightRatio);

				int newWidth = (int)(frame.Width * scaleFactor);
				int newHeight = (int)(frame.Height * scaleFactor);

				frame.Resize(newWidth, newHeight, ResizeType.HighQualityResample);

				// Here the page keeps the full target size rather than the resized frame size.
				pdfOptions.PageSize = targetSize;

				string tempPdfPath = Path.Combine(tempDirectory, $"page{i + 1}.pdf");
				frame.Save(tempPdfPath, pdfOptions);

				// Frame 0 becomes the output file itself and each later page PDF is appended to
				// it, so pages follow frame order.
				if (i > 0)
					MergePdfFiles(outputTmp, tempPdfPath);
				else
					File.Move(tempPdfPath, outputTmp);
			}
		}

		private static void ConvertSinglePageImage(string input, string outputTmp, PdfFormat pdfFormat, int pdfExportOptimize, string tempDirectory)
		{
			using var image = Image.Load(input);

			var pdfOptions = new PdfOptions();

			var pdfCoreOptions = new PdfCoreOptions();

			if (pdfExportOptimize != 0)
			{
				pdfCoreOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
				pdfCoreOptions.Compression = PdfImageCompressionOptions.Jpeg;
			}

			if (pdfFormat == PdfFormat.PdfA)
			{
				pdfCoreOptions.PdfCompliance = PdfComplianceVersion.PdfA1a;
			}

			pdfOptions.PdfCoreOptions = pdfCoreOptions;

			var portraitSize = new SizeF(595, 842);
			var landscapeSize = new SizeF(842, 595);

			var targetSize = ShouldBeLandscape(image.Width, image.Height) ? landscapeSize : portraitSize;

			float widthRatio = targetSize.Width / image.Width;
			float heightRatio = targetSize.Height / image.Height;
			float scaleFactor = Math.Min(widthRatio, heightRatio);

			int newWidth = (int)(image.Width * scaleFactor);
			int newHeight = (int)(image.Height * scaleFactor);

			image.Resize(newWidth, newHeight, ResizeType.HighQualityResample);

			// Unlike the TIFF route, the page is sized to the resized image itself.
			pdfOptions.PageSize = new SizeF(newWidth, newHeight);

			string tempPdfPath = Path.Combine(tempDirectory, "page1.pdf");

			image.Save(tempPdfPath, pdfOptions);

			File.Move(tempPdfPath, outputTmp);
		}

		/// <summary>
		/// Appends every page of sourceFile to destinationFile and saves the result back over
		/// destinationFile; a failure is rethrown with only its message text.
		/// </summary>
		private static void MergePdfFiles(string destinationFile, string sourceFile)
		{
			try
			{
				using (var destinationDocument = new Document(destinationFile))
				{
					using (var sourceDocument = new Document(sourceFile))
					{
						destinationDocument.Pages.Add(sourceDocument.Pages);
					}

					destinationDocument.Save(destinationFile);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Ошибка при объединении PDF файлов: " + ex.Message);
			}
		}

		/// <summary>
		/// Deletes the folder's top-level files and then the folder; errors are only written to the
		/// console, so cleanup does not replace the conversion's own result or error.
		/// </summary>
		private static void DeleteTemporaryFiles(string directoryPath)
		{
			if (Directory.Exists(directoryPath))
			{
				try
				{
					foreach (string file in Directory.GetFiles(directoryPath))
					{
						File.Delete(file);
					}

					Directory.Delete(directoryPath);
				}
				catch (Exception ex)
				{
					Console.WriteLine("Ошибка при удалении временных файлов: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Sets the Imaging license, saves the image once into a MemoryStream and copies it to
		/// outputStream from its start, with no page fitting or per-frame handling.
		/// </summary>
		public static void Convert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			SetAsposeLicense.ImagingLicense();

			using (var tempStream = new MemoryStream())
			{
				tempStream.Position = 0;

				using (var image = Image.Load(input))
				{
					var pdfOptions = new PdfOptions();

					var pdfCoreOptions = new PdfCoreOptions();

					if (pdfExportOptimize != 0)
					{
						pdfCoreOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
						pdfCoreOptions.Compression = PdfImageCompressionOptions.Jpeg;
					}

					if (pdfFormat == PdfFormat.PdfA)
					{
						pdfCoreOptions.PdfCompliance = PdfComplianceVersion.PdfA1a;
					}

					pdfOptions.PdfCoreOptions = pdfCoreOptions;

					pdfOptions.PdfDocumentInfo = new PdfDocumentInfo();

					tempStream.SetLength(0);

					image.Save(tempStream, pdfOptions);
				}

				tempStream.Position = 0;

				tempStream.CopyTo(outputStream);
			}
		}

		/// <summary>
		/// Same conversion as the overload above, loading the image from inputStream instead of a
		/// path.
		/// </summary>
		public static void Convert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			SetAsposeLicense.ImagingLicense();

			using (var tempStream = new MemoryStream())
			{
				using (var image = Image.Load(inputStream))
				{
					var pdfOptions = new PdfOptions();

					var pdfCoreOptions = new PdfCoreOptions();

					if (pdfExportOptimize != 0)
					{
						pdfCoreOptions.JpegQuality = pdfExportOptimize <= 0 ? 20 : pdfExportOptimize;
						pdfCoreOptions.Compression = PdfImageCompressionOptions.Jpeg;
					}

					if (pdfFormat == PdfFormat.PdfA)
					{
						pdfCoreOptions.PdfCompliance = PdfComplianceVersion.PdfA1a;
					}

					pdfOptions.PdfCoreOptions = pdfCoreOptions;

					pdfOptions.PdfDocumentInfo = new PdfDocumentInfo();

					image.Save(tempStream, pdfOptions);
				}

				tempStream.Position = 0;

				tempStream.CopyTo(outputStream);
			}
		}

		/// <summary>
		/// Above 2000 pixels on both sides the aspect ratio is tested against 1.2 and 0.8 first:
		/// 3000x2400 gives 1.25 and is landscape, 2400x3000 gives 0.8, falls through to the 1.0
		/// test and is portrait. Smaller images are landscape only when wider than tall.
		/// </summary>
		private static bool ShouldBeLandscape(int width, int height)
		{
			if (width > 2000 && height > 2000)
			{
				double aspectRatio = (double)width / height;

				if (aspectRatio > 1.2) return true;
				if (aspectRatio < 0.8) return false;
				return aspectRatio > 1.0;
			}
			return width > height;
		}
	}
}
