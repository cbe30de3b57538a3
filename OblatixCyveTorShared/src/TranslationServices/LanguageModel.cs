/*
 * A language's short name with its native name, as LanguagesEnumerator lists them.
 */
namespace Oblatix.CyveTor.Shared.TranslationServices;

public record LanguageModel(string ShortName, string LongName);
