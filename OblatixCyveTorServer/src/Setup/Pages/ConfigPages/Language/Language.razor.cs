/*
 * Backs the setup page where the user picks the server display language. On start it loads the
 * translation, reads the stored language from global settings if the setup database is ready, and
 * lists every language. The markup renders each language with GetSelectedLanguageHtml, SetLanguage
 * records the user's choice in _language, and OnOK writes it back and returns to the index page.
 * IsLoading wraps both async phases so the page can show a busy state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Language;

public partial class Language : ComponentBase
{
    public Translation Translation = default!;

    public bool IsLoading;

    [Inject]
    public NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; } = default!;

    [Inject]
    public ILogger<Language> Logger { get; set; } = default!;

    [Inject]
    public LanguagesEnumerator LanguagesEnumerator { get; set; } = default!;
    [Inject]
    public TranslationCache TranslationCache { get; set; } = default!;

    public LanguageModel[] Languages = [];

    /// <summary>
    /// Short name of the chosen language. It starts as "en" and keeps that value when the setup
    /// database is not initialized.
    /// </summary>
    private string _language = "en";

    protected override async Task OnInitializedAsync()
    {
        IsLoading = true; 
        // Renders right away so the loading state shows before the translation is awaited.
        await InvokeAsync(StateHasChanged);

        try
        {
            Translation = await TranslationCache.GetTranslationAsync(cancellationToken: CancellationToken.None);

            if (SetupDatabaseServiceProvider.IsInitialized)
            {
                _language = SetupDatabaseServiceProvider.GetRequiredService<GlobalAppSettings>().GetSnapshot().GetDisplayLanguage();
            }

            Languages = LanguagesEnumerator.GetAllLanguages();
            await base.OnInitializedAsync();
        }
        catch (Exception e)
        {
            // Failures are only logged, which can leave Languages empty and Translation unset; the
            // finally block still clears IsLoading.
            Logger.LogError(e, e.Message);
        }
        finally
        {
            IsLoading = false; 
        }
    }

    private string GetSelectedLanguageHtml(LanguageModel languageModel)
    {
        // For example, ShortName "de" with _language "de" yields `<option value="de"
        // selected>German</option>` when LongName is "German"; any other language gets no selected
        // attribute.
        var selected = languageModel.ShortName == _language ? " selected" : "";
        return $"<option value=\"{languageModel.ShortName}\"{selected}>{languageModel.LongName}</option>";
    }

    private void SetLanguage(ChangeEventArgs args)
    {
        if (args.Value != null)
        {
            // A null value leaves the previous choice in place.
            _language = args.Value.ToString() ?? string.Empty;
        }
    }

    public async Task OnOK()
    {
        IsLoading = true; 
        await InvokeAsync(StateHasChanged);

        try
        {
            // Without an initialized database nothing is stored, and the page only navigates back.
            if (SetupDatabaseServiceProvider.IsInitialized)
            {
                // The updater is disposed when this block ends, after the commit.
                using var updater = await SetupDatabaseServiceProvider
                    .GetRequiredService<GlobalAppSettings>()
                    .GetUpdaterAsync()
                    .ConfigureAwait(false);
                
                updater.SetDisplayLanguage(_language);
                await updater.CommitAsync().ConfigureAwait(false);
            }

            NavigationManager.NavigateTo(Urls.Index());
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            // IsLoading is reset only on failure, because on success the page has already
            // navigated away.
            IsLoading = false; 
        }
    }
}
