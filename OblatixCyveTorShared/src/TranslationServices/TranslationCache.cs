using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Invoicing.Invoices;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Shared.TranslationServices;

/// <summary>
/// The translation of the server's display language (setting display.language); keys missing in
/// it come from English. Translations are read once and kept until Invalidate; the kept one has the
/// invoice label overrides (invoicing.translations) on top, read from the scope they are saved in
/// (under multitenancy the tenant's), while one read without the cache (useCache false) is the
/// plain translation.
/// </summary>
public class TranslationCache(GlobalAppSettings appSettings, IMultitenancySettings multitenancySettings)
{
    public const string DefaultLanguage = "en";

    private readonly Dictionary<string, Translation> _translations = new();

    public Task<Translation> GetTranslationAsync(bool useCache = true, CancellationToken cancellationToken = default)
    {
        var snapshot = appSettings.GetSnapshotForGlobalScope();
        var language = snapshot.GetDisplayLanguage();
        if (!useCache)
        {
            return Task.FromResult(Create(language, null));
        }

        var scopes = multitenancySettings.Enabled ? appSettings.ScopesAccessor?.Scopes ?? [] : [];
        var key = $"{language}|{string.Join(",", scopes)}";
        lock (_translations)
        {
            if (!_translations.TryGetValue(key, out var translation))
            {
                translation = Create(language, appSettings.GetSnapshot(scopes).GetInvoiceTranslations());
                _translations[key] = translation;
            }

            return Task.FromResult(translation);
        }
    }

    private static Translation Create(string language, InvoiceTranslations? overrides)
    {
        var mapper = Read(DefaultLanguage);
        foreach (var (key, value) in (language == DefaultLanguage ? [] : Read(language)).Concat(overrides ?? []))
        {
            mapper[key] = value;
        }

        return new Translation(mapper, JsonConvert.SerializeObject(mapper));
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
