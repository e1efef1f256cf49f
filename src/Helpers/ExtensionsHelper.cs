/*
 * Checks that an input path and an output path end in the expected extensions. The input is
 * checked first, and FileFormatException is thrown for the first mismatch.
 */
using Briraria.Platform.Converter.CustomExceptions;

namespace Briraria.Platform.Converter.Helpers;

public static class ExtensionsHelper
{
    public static void CheckTheFileExtensions(string input, string output,
        string inputExtension, string outputExtensions)
    {
        // Path.GetExtension keeps the leading dot, so the expected values need it too. For
        // example, "Report.PDF" yields ".PDF", which matches ".pdf" because case is ignored; a
        // path with no extension yields an empty string and fails.
        var inExtension = Path.GetExtension(input);

        if (!inExtension.Equals(inputExtension, StringComparison.OrdinalIgnoreCase))
            throw new FileFormatException(input, inputExtension);

        var outExtension = Path.GetExtension(output);
        if (!outExtension.Equals(outputExtensions, StringComparison.OrdinalIgnoreCase))
            throw new FileFormatException(output, outputExtensions);
    }
}
