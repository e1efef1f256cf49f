/*
 * Exception whose localized message is formatted with the expected file format first and the file
 * path second.
 */
using Briraria.Platform.Converter.Localization;

namespace Briraria.Platform.Converter.CustomExceptions
{
    public class FileFormatException : Exception
    {
        public FileFormatException(string inputFile, string fileFormat) :
            base(string.Format(ConverterLocalization.ExtensionError, fileFormat, inputFile)) { }
    }
}
