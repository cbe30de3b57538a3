/*
 * Lets the user edit the core and reporting database connection strings during setup. On
 * initialization it reads both strings and the provider from a settings snapshot into public
 * fields, which the markup binds to. On OK it builds an updated copy of the dynamic settings from
 * the edited fields and passes it, together with a callback that writes both strings to the
 * settings file, to the database connection handler, which returns a navigation URL. Navigation
 * happens only once the setup database service provider reports it is initialized. IsLoading is
 * raised before and cleared after each operation so the page can show progress.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

public partial class ConnectionStrings : ComponentBase
{
    public Translation? Translation;
    public string? Core;
    public string? Reports;
    public string? ErrorMessage;
    public bool IsLoading;
    public string? DatabaseProvider;

    [Inject] public NavigationManager NavigationManager { get; set; } = null!;
    [Inject] public ILogger<ConnectionStrings> Logger { get; set; } = null!;
    [Inject] public TranslationCache TranslationCache { get; set; } = null!;
    [Inject] public SettingsFileUpdater SettingsFileUpdater { get; set; } = null!;
    [Inject] public DatabaseConnectionHandler DatabaseConnectionHandler { get; set; } = null!;
    [Inject] public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Raised and rendered before the first await so a loading state is visible while
        // translation and settings are fetched.
        IsLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            Translation = await TranslationCache.GetTranslationAsync();

            var snapshot = SettingsFileUpdater.GetSnapshot();

            Core = snapshot.Get<string>("database.connectionString");
            Reports = snapshot.Get<string>("reporting.database.connectionString");
            // A missing provider key falls back to "SQLite", matching the default used by the
            // summary card.
            DatabaseProvider = snapshot.Get<string>("database.provider") ?? "SQLite";

            await base.OnInitializedAsync();
        }
        catch (Exception e)
        {
            // Initialization failures are only logged, so the fields stay null and no ErrorMessage
            // is shown.
            Logger.LogError(e, e.Message);
        }
        finally
        {
            // Cleared in finally so a failed load does not leave the page stuck in its loading
            // state.
            IsLoading = false;
        }
    }

    public async Task OnOk()
    {
        IsLoading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Get the current snapshot for validation/checks
            var snapshot = SettingsFileUpdater.GetSnapshot();

            // The snapshot's dynamic settings are the base, and only the two connection string
            // keys are overridden below.
            var dynamicSettings = snapshot.GetDynamicSettings();

            // The result of the chained Update calls is reassigned, so the handler receives the
            // value carrying the edited strings.
            dynamicSettings = dynamicSettings
                .Update("database.connectionString", Core)
                .Update("reporting.database.connectionString", Reports);

            var navigation = await DatabaseConnectionHandler
                .HandleExistingDatabaseAndGetNavigationUrl(
                    dynamicSettings, // validation
                    async ct =>
                    {
                        // The updater is disposed when the callback ends, after the commit.
                        using var updater = await SettingsFileUpdater
                            .GetUpdaterAsync(ct)
                            .ConfigureAwait(false);

                        updater.Update(
                            "database.connectionString",
                            Core!,
                            UpdateOptions.SingleFile);

                        updater.Update(
                            "reporting.database.connectionString",
                            Reports!,
                            UpdateOptions.SingleFile);

                        // Both updates are committed together, after being staged with the
                        // SingleFile option.
                        await updater.CommitAsync(ct).ConfigureAwait(false);
                    } // settings write
                )
                .ConfigureAwait(false);

            // If the provider is not initialized, the user stays on this page with no navigation
            // and no error message.
            if (SetupDatabaseServiceProvider.IsInitialized)
            {
                NavigationManager.NavigateTo(navigation);
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            // The exception is turned into a translated message for display on the page, in
            // addition to being logged.
            ErrorMessage = ErrorMessageHelper.GetMessage(e, Translation!);
        }
        finally
        {
            IsLoading = false;
        }
    }
}
