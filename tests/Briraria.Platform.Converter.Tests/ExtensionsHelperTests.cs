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
        Assert.Contains("Extension incorrect, valid [a.doc], current [.docx]", input.Message);

        var output = Assert.Throws<FileFormatException>(() =>
            ExtensionsHelper.CheckTheFileExtensions("a.docx", "b", ".docx", ".pdf"));
        Assert.Contains("[b]", output.Message);
        Assert.Contains("[.pdf]", output.Message);

        ExtensionsHelper.CheckTheFileExtensions("A.DOCX", "B.Pdf", ".docx", ".PDF");
    }
}
