/*
 * Builds the summary card for the database settings. It loads the translation and a settings
 * snapshot, derives a title and a provider-specific description with English fallbacks, and
 * returns a view model whose action navigates to the connection strings page.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Components;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

public class ConnectionStringsConfigSummary : IConfigSummary
{
    private readonly TranslationCache _translationCache;
    private readonly SettingsFileUpdater _settingsFileUpdater;

    public ConnectionStringsConfigSummary(TranslationCache translationCache, SettingsFileUpdater settingsFileUpdater)
    {
        _translationCache = translationCache;
        _settingsFileUpdater = settingsFileUpdater;
    }

    public async Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
        var snapshot = _settingsFileUpdater.GetSnapshot();

        // Computed once and captured by the local NavigatorAction below.
        var url = Urls.ConnectionStrings("");

        var title = translation.Mapper.GetValueOrDefault("setup.databaseTitle") ?? "Database";

        var dbProvider = snapshot.Get<string>("database.provider") ?? "SQLite";
        // Only SQLite gets the recommendation text. For example, provider "PostgreSQL" yields an
        // empty description, while a missing provider defaults to "SQLite" and gets it.
        var description = dbProvider == "SQLite"
            ? translation.Mapper.GetValueOrDefault("setup.databaseDescription") ?? "We recommend SQLite for up to 5 users. For more than 5 users please use MS SQL or PostgreSQL"
            : "";

        return new(title, dbProvider, description, "database", NavigatorAction, null, false);

        // Navigates with whatever NavigationManager the caller supplies when it invokes the view
        // model's action.
        void NavigatorAction(NavigationManager nm)
        {
            nm.NavigateTo(url);
        }
    }
}
