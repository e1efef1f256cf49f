/*
 * Checks that CheckTheFileExtensions throws FileFormatException naming the expected extension and
 * the whole given file name, for a bad input and for a bad output.
 */
using Briraria.Platform.Converter.Helpers;
using FileFormatException = Briraria.Platform.Converter.CustomExceptions.FileFormatException;

namespace Briraria.Platform.Converter.Tests;

public class ExtensionsHelperTests
{
    [Fact]
    public void WrongInputOrOutputExtensionIsRefusedWithTheLocalizedMessage()
    {
        var input = Assert.Throws<FileFormatException>(() =>
            ExtensionsHelper.CheckTheFileExtensions("a.doc", "b.pdf", ".docx", ".pdf"));
        Assert.Contains("Extension incorrect, valid [.docx], current [a.doc]", input.Message);

        var output = Assert.Throws<FileFormatException>(() =>
            ExtensionsHelper.CheckTheFileExtensions("a.docx", "b", ".docx", ".pdf"));
        Assert.Contains("valid [.pdf], current [b]", output.Message);

        // Matching ignores letter case on both sides, so this call must not throw.
        ExtensionsHelper.CheckTheFileExtensions("A.DOCX", "B.Pdf", ".docx", ".PDF");
    }
}
