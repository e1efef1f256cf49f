/*
 * Registers with Aspose.Words, under the "ru-RU" language key, a Russian hyphenation dictionary
 * embedded as a manifest resource in this assembly, and removes that registration.
 */
using System.Reflection;
using Aspose.Words;

namespace Briraria.Platform.Converter.Helpers;

public static class HyphenationHelper
{
    public static void LoadHyphenationDictionary()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        string resourceName = "Briraria.Platform.Converter.Dictionary.hyph_ru_RU.dic";

        using Stream stream = assembly.GetManifestResourceStream(resourceName);
        Hyphenation.RegisterDictionary("ru-RU", stream);
    }

    public static void UnLoadHyphenationDictionary()
    {
        // Removes the registration that LoadHyphenationDictionary made under the same "ru-RU" key.
        Hyphenation.UnregisterDictionary("ru-RU");
    }
}
