/*
 * Builds the summary card for the port setting. It shows web.host.portNumber from the settings
 * file snapshot, or "8080" when the setting is absent. The title and description are translated
 * with English fallbacks, and navigating goes to the port page.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Components;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.PortNumber;

public class PortNumberConfigSummary : IConfigSummary
{
    private readonly TranslationCache _translationCache;
    private readonly SettingsFileUpdater _settingsFileUpdater;

    public PortNumberConfigSummary(TranslationCache translationCache, SettingsFileUpdater settingsFileUpdater)
    {
        _translationCache = translationCache;
        _settingsFileUpdater = settingsFileUpdater;
    }

    public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);

        return new ConfigSummaryViewModel(
            translation.Mapper.GetValueOrDefault("setup.portTitle") ?? "Port",
            _settingsFileUpdater.GetSnapshot().Get<string>("web.host.portNumber") ?? "8080",
            translation.Mapper.GetValueOrDefault("setup.portDescription") ??
            "CyveTor Server is a web server, which responds to requests on the specified port.",
            IconAssetName: "ethernet-port",
            OnNavigate: static nm => nm.NavigateTo(Urls.PortNumber())
            );
    }
}
