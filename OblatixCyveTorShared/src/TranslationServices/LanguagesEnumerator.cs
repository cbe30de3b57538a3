/*
 * Finds languages by scanning the assembly's embedded resource names for the translation prefix
 * and a .json ending, sorted by short name.
 */
using System.Globalization;

namespace Oblatix.CyveTor.Shared.TranslationServices;

/// <summary>
/// The languages there are translations of (Translations/{shortName}.json, embedded).
/// </summary>
public class LanguagesEnumerator
{
    public const string ResourcePrefix = "Oblatix.CyveTor.Shared.TranslationServices.Translations.";

    public LanguageModel[] GetAllLanguages()
    {
        return typeof(LanguagesEnumerator).Assembly.GetManifestResourceNames()
            .Where(n => n.StartsWith(ResourcePrefix) && n.EndsWith(".json"))
            .Select(n => n[ResourcePrefix.Length..^".json".Length])
            .Select(shortName => new LanguageModel(shortName, CultureInfo.GetCultureInfo(shortName).NativeName))
            .OrderBy(l => l.ShortName)
            .ToArray();
    }
}
