/*
 * Builds the summary card for the sign-in setting from translations and the current settings
 * snapshot. The description names the user source that the snapshot reports, and the card's action
 * opens the authentication page. When a translation key is missing, each text falls back to an
 * English literal.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;
namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Authentication;

public class AuthenticationTypeConfigSummary : IConfigSummary
{
    private readonly SettingsFileUpdater _settingsFileUpdater;
    private readonly TranslationCache _translationCache;

    public AuthenticationTypeConfigSummary(SettingsFileUpdater settingsFileUpdater, TranslationCache translationCache)
    {
        _settingsFileUpdater = settingsFileUpdater;
        _translationCache = translationCache;
    }

    public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
    {
        var translations = await _translationCache.GetTranslationAsync(false, cancellationToken);
        
        var title = translations.Mapper.GetValueOrDefault("setup.authTitle") ?? "Authentication";
        
        string description;

        // The snapshot is read on each call, so the summary follows whatever the settings file
        // holds at that moment.
        if (!_settingsFileUpdater.GetSnapshot().IsWindowsAuthentication())
        {
            description = translations.Mapper.GetValueOrDefault("setup.cyveTorServerUsers") ?? $"CyveTor Server users";
        }
        else
        {
            description = translations.Mapper.GetValueOrDefault("setup.windowsUsers") ?? "Windows users";
        }
        
        var popupText = translations.Mapper.GetValueOrDefault("setup.authDescription") ?? "Use “Windows users” if this machine and users are part of the same domain.";
        
        // The static lambda captures nothing; the caller supplies the NavigationManager, and the
        // lambda goes to the authentication page's URL.
        return new ConfigSummaryViewModel(title, description, popupText, "users", static nm => nm.NavigateTo(Urls.Authentication()), null);
    }
}
