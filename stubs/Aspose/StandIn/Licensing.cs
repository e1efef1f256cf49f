// Stand-in for the commercial Aspose libraries: the licence check every product's License.SetLicense runs.
// It holds no key, so it refuses every licence; nothing lets it pass.
namespace Aspose.StandIn;

internal static class Licensing
{
    /// <summary>
    /// Looks for the licence file as given, then beside the program. A missing file gives
    /// FileNotFoundException naming it; a file that exists cannot be verified without a key.
    /// </summary>
    public static void Refuse(string product, string licenseName)
    {
        var candidates = new[] { licenseName, Path.Combine(AppContext.BaseDirectory, Path.GetFileName(licenseName ?? "")) };
        var found = candidates.FirstOrDefault(p => !string.IsNullOrEmpty(p) && File.Exists(p));
        if (found == null)
            throw new FileNotFoundException($"Aspose.{product}: licence file '{licenseName}' was not found.", licenseName);
        throw new InvalidOperationException(
            $"Aspose.{product}: licence file '{found}' cannot be verified: this stand-in holds no key, so no licence is accepted.");
    }
}
