// Stand-in for the commercial Aspose.Words library: the registry of hyphenation dictionaries by language.
namespace Aspose.Words;

public static class Hyphenation
{
    private static readonly Dictionary<string, List<string>> Dictionaries = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Reads a hyphenation pattern file (its first line names the encoding; then directives and patterns, one a line)
    /// and registers its patterns for the language, replacing any registered before.
    /// </summary>
    public static void RegisterDictionary(string language, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        using var reader = new StreamReader(stream, leaveOpen: true);
        var patterns = new List<string>();
        reader.ReadLine();
        while (reader.ReadLine() is { } line)
        {
            line = line.Trim();
            if (line.Length > 0 && !line.StartsWith('%') && !line.Contains(' ') && line.Any(char.IsDigit))
                patterns.Add(line);
        }
        if (patterns.Count == 0)
            throw new ArgumentException($"The hyphenation dictionary for '{language}' holds no patterns.", nameof(stream));
        lock (Dictionaries)
            Dictionaries[language] = patterns;
    }

    public static void UnregisterDictionary(string language)
    {
        lock (Dictionaries)
        {
            if (!Dictionaries.Remove(language))
                throw new ArgumentException($"No hyphenation dictionary is registered for '{language}'.", nameof(language));
        }
    }
}
