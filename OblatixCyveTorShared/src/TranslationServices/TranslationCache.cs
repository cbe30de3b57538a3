using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.TranslationServices;

/// <summary>
/// The translation of the server's display language (setting display.language); keys missing in
/// it come from English. Translations are read once and kept until Invalidate.
/// </summary>
public class TranslationCache(GlobalAppSettings appSettings)
{
    public const string DefaultLanguage = "en";

    private readonly Dictionary<string, Translation> _translations = new();

    public Task<Translation> GetTranslationAsync(bool useCache = true, CancellationToken cancellationToken = default)
    {
        var language = appSettings.GetSnapshotForGlobalScope().GetDisplayLanguage();

        lock (_translations)
        {
            if (!useCache || !_translations.TryGetValue(language, out var translation))
            {
                var mapper = Read(DefaultLanguage);
                foreach (var (key, value) in language == DefaultLanguage ? [] : Read(language))
                {
                    mapper[key] = value;
                }

                translation = new Translation(mapper, JsonConvert.SerializeObject(mapper));
                _translations[language] = translation;
            }

            return Task.FromResult(translation);
        }
    }

    public void Invalidate()
    {
        lock (_translations)
        {
            _translations.Clear();
        }
    }

    private static Dictionary<string, string> Read(string language)
    {
        using var stream = typeof(TranslationCache).Assembly.GetManifestResourceStream($"{LanguagesEnumerator.ResourcePrefix}{language}.json");
        if (stream == null)
        {
            return new Dictionary<string, string>();
        }

        using var reader = new StreamReader(stream);
        return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())!;
    }
}
