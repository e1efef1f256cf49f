/*
 * Renders plain text as a PDF with Aspose.Pdf. Each Convert overload reads the whole input into
 * bytes, DecodeBestEffort turns them into a string by byte-order mark, strict UTF-8 or code page
 * 1251, and ConvertTextToStream lays the text out as one preformatted HTML block. The file
 * overload writes through output plus ".tmp" and moves it onto output only after the save
 * succeeds.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Briraria.Platform.Converter.Types;
using Briraria.Platform.ThirdParty.AsposeLicense;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using PdfFormat = Briraria.Platform.Converter.Types.PdfFormat;
using PdfVersion = Briraria.Platform.Converter.Types.PdfVersion;

namespace Briraria.Platform.Converter.Converters.FileToPdf
{
	public class AsposeTextConverter
	{
		/// <summary>
		/// Guards the one-time registration of the code-pages provider, together with
		/// _cpRegistered, which is checked before and after taking the lock.
		/// </summary>
		private static readonly object _encodingLock = new object();

		private static bool _cpRegistered;

		public static void Convert(ILogger logger, string input, string output, bool overwrite, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			logger.LogDebug("AsposeTextConverter. start convertation: {inputFile}", [input]);

			string outputTmp = output + ".tmp";

			try
			{
				logger.LogDebug("AsposeTextConverter. License: {inputFile}", [input]);
				var dataForDecode = File.ReadAllBytes(input);
				ConvertTextToFile(DecodeBestEffort(dataForDecode), outputTmp, pdfFormat, pdfVersion, pdfExportOptimize);

				if (overwrite && File.Exists(output))
				{
					File.Delete(output);
				}

				File.Move(outputTmp, output);

				logger.LogDebug("AsposeTextConverter. end convertation: {inputFile} -> {outputFile} ", input, output);
			}
			catch (Exception ex)
			{
				try
				{
					// The delete is wrapped so a failed cleanup cannot hide the conversion error,
					// which is kept as InnerException.
					if (File.Exists(outputTmp)) File.Delete(outputTmp);
				}
				catch { }
				throw new Exception($"Ошибка конвертации AsposeTextConverter: {input}", ex);
			}
		}

		public static void Convert(string input, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			var dataForDecode = File.ReadAllBytes(input);
			ConvertTextToStream(DecodeBestEffort(dataForDecode), outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
		}

		public static void Convert(Stream inputStream, Stream outputStream, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			byte[] bytes;

			using (var ms = new MemoryStream())
			{
				// A seekable stream is rewound so the whole content is decoded even if the caller
				// already read part of it; a non-seekable one is read from where it stands.
				if (inputStream.CanSeek)
				{
					inputStream.Position = 0;
				}

				inputStream.CopyTo(ms);

				bytes = ms.ToArray();
			}

			ConvertTextToStream(DecodeBestEffort(bytes), outputStream, pdfFormat, pdfVersion, pdfExportOptimize);
		}

		private static void ConvertTextToFile(string text, string outputPdfPath, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			// FileMode.Create truncates a .tmp file left over from an earlier run.
			using (var os = new FileStream(outputPdfPath, FileMode.Create, FileAccess.Write))
			{
				ConvertTextToStream(text, os, pdfFormat, pdfVersion, pdfExportOptimize);
			}
		}

		private static void ConvertTextToStream(string text, Stream output, PdfFormat pdfFormat, PdfVersion pdfVersion, int pdfExportOptimize)
		{
			SetAsposeLicense.PdfLicense();

			// Empty input still yields a page, holding a single space.
			if (string.IsNullOrEmpty(text))
				text = " ";

			if (text.IndexOf('\0') >= 0)
				text = text.Replace("\0", "");

			// Encoding makes markup in the text print literally, e.g. "a < b" becomes "a &lt; b"
			// inside the pre element.
			string htmlText = WebUtility.HtmlEncode(text);

			string font = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
				? "'Consolas','Courier New','Lucida Console',monospace"
				: "'DejaVu Sans Mono','Liberation Mono','Noto Sans Mono',monospace";

			// pre-wrap keeps the text's line breaks and runs of spaces while still wrapping long
			// lines at the page width.
			string html = $"<pre style=\"white-space:pre-wrap; font-family:{font}; font-style:normal; font-weight:400; font-size:10pt; line-height:1.3; margin:0;\">{htmlText}</pre>";

			using (var document = new Document())
			{
				var page = document.Pages.Add();

				page.PageInfo.Margin = new MarginInfo(36, 36, 36, 36);

				page.Paragraphs.Add(new HtmlFragment(html));

				document.Save(output);
			}
		}

		private static string DecodeBestEffort(byte[] data)
		{
			// The unlocked test skips the lock once registration is done; the locked test stops
			// two threads from both registering. Registration is what lets GetEncoding(1251) below
			// resolve.
			if (!_cpRegistered)
			{
				lock (_encodingLock)
				{
					if (!_cpRegistered)
					{
						Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

						_cpRegistered = true;
					}
				}
			}

			if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
			{
				return Encoding.UTF8.GetString(data, 3, data.Length - 3);
			}

			// The UTF-32 LE mark begins with FF FE, so it must be tested before the UTF-16 LE
			// check below, or such files would be decoded as UTF-16.
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xFE && data[2] == 0x00 && data[3] == 0x00)
			{
				return Encoding.UTF32.GetString(data, 4, data.Length - 4);
			}

			if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
			{
				return Encoding.Unicode.GetString(data, 2, data.Length - 2);
			}

			if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
			{
				return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
			}

			if (data.Length >= 4 && data[0] == 0x00 && data[1] == 0x00 && data[2] == 0xFE && data[3] == 0xFF)
			{
				return new UTF32Encoding(true, true).GetString(data, 4, data.Length - 4);
			}

			// Without a mark, data is tried as strict UTF-8, which throws on any invalid sequence.
			// Failing text falls back to code page 1251, and if that encoding cannot be used, to
			// lenient UTF-8 with replacement characters.
			try
			{
				var strict = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

				var s = strict.GetString(data);

				return (s.Length > 0 && s[0] == '\uFEFF') ? s[1..] : s;
			}
			catch (DecoderFallbackException)
			{
				try
				{
					return Encoding.GetEncoding(1251).GetString(data);
				}
				catch
				{
					return Encoding.UTF8.GetString(data);
				}
			}
		}
	}
}
