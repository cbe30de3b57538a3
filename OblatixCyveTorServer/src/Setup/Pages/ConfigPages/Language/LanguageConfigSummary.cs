/*
 * Builds the summary card for the language setting. The title and description come from the
 * translation, with English fallbacks. The value shown is the long name of the stored display
 * language, and navigating goes to the language page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Language;

public class LanguageConfigSummary : IConfigSummary
{
    private readonly TranslationCache _translationCache;
    private readonly LanguagesEnumerator _languagesEnumerator;
    private readonly ISetupDatabaseServiceProvider _setupDatabaseServiceProvider;

    public LanguageConfigSummary(TranslationCache translationCache, LanguagesEnumerator languagesEnumerator, ISetupDatabaseServiceProvider setupDatabaseServiceProvider)
    {
        _translationCache = translationCache;
        _languagesEnumerator = languagesEnumerator;
        _setupDatabaseServiceProvider = setupDatabaseServiceProvider;
    }

    public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
        return new ConfigSummaryViewModel(
            translation.Mapper.GetValueOrDefault("setup.languageTitle") ?? "Server language",
            _languagesEnumerator.GetAllLanguages()
                .Single(l => l.ShortName == _setupDatabaseServiceProvider.GetRequiredService<GlobalAppSettings>().GetSnapshot().GetDisplayLanguage())
                .LongName,
            translation.Mapper.GetValueOrDefault("setup.languageDescription") ??
            "Change display language for CyveTor Server",
            IconAssetName: "globe",
            OnNavigate: static nm => nm.NavigateTo(Urls.Language()));
    }
}
