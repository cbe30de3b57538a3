/*
 * A hand-built Blazor setup page that lets the user pick how people sign in and saves that choice
 * to the settings file. On init it loads translations and the stored type, which sets IsWindows
 * and AuthenticationType. BuildRenderTree wraps two radio buttons in SettingsLayout. OnChange
 * copies each clicked value into AuthenticationType, and OnOk writes that value through
 * SettingsFileUpdater and returns to the index page. IsLoading is shared with the layout, which
 * can also set it through its change callback.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Authentication;

/// <summary>
/// Setup page for choosing the sign-in mode. It stores "web.authentication.type" as null for
/// Windows accounts and as "CyveTor" for the server's own accounts.
/// </summary>
[Route("/authentication")]
public class Authentication : ComponentBase
{
    /// <summary>
    /// Translation stays null until OnInitializedAsync loads it, so every render call reads it
    /// through ?. and shows empty text until then.
    /// </summary>
    public Translation Translation = null!;
    /// <summary>
    /// IsWindows is set only in OnInitializedAsync, so the checked state of both radios shows the
    /// saved value, not later clicks; AuthenticationType tracks the clicks.
    /// </summary>
    public bool IsWindows = true;
    public string AuthenticationType = "Windows";

    [Inject]
    public NavigationManager NavigationManager { get; set; } = null!;
    [Inject]
    public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; } = null!;
    [Inject]
    public ILogger<Authentication> Logger { get; set; } = null!;
    [Inject]
    public TranslationCache TranslationCache { get; set; } = null!;
    [Inject]
    public SettingsFileUpdater SettingsFileUpdater { get; set; } = null!;

    public bool IsLoading = false;

    protected override async Task OnInitializedAsync()
    {
        // When the setup database service is not initialized, nothing is loaded, so the page keeps
        // the Windows defaults and a null Translation.
        if (!SetupDatabaseServiceProvider.IsInitialized)
        {
            return;
        }

        IsLoading = true;
        // Rendering here shows the loading state before the translation and settings reads are
        // awaited.
        await InvokeAsync(StateHasChanged);
        
        try
        {
            Translation = await TranslationCache.GetTranslationAsync();
            var type = SettingsFileUpdater.GetSnapshot().Get<string?>("web.authentication.type");
            // Example: a missing key gives null, so IsWindows is true; "CyveTor" or any other
            // string gives false, and AuthenticationType then becomes "CyveTor".
            IsWindows = type is null or "Windows";
            // AuthenticationType holds the radio values "Windows" or "CyveTor", and OnOk
            // compares against them.
            AuthenticationType = IsWindows ? "Windows" : "CyveTor";
            
            await base.OnInitializedAsync();
        }
        catch (Exception e)
        {
            // A failure is only logged, and the finally block still clears IsLoading so the page
            // does not stay in its loading state.
            Logger.LogError(e, e.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }
    
    private void OnChange(ChangeEventArgs args)
    {
        // A null value is ignored, so AuthenticationType keeps the previous choice.
        if (args.Value is not null)
        {
            AuthenticationType = args.Value.ToString()!;
        }
    }

    private async Task OnOk()
    {
        IsLoading = true;
        await InvokeAsync(StateHasChanged);
            
        try
        {
            // The using declaration disposes the updater when the try block ends, after
            // CommitAsync.
            using var updater = await SettingsFileUpdater.GetUpdaterAsync();
            // "Windows" is written as null, and OnInitializedAsync reads null back as Windows, so
            // the two methods must agree on this mapping.
            updater.Update("web.authentication.type", AuthenticationType == "Windows" ? null : AuthenticationType);
            await updater.CommitAsync();
            // IsLoading is not reset on success because the user leaves the page; only the catch
            // path clears it so the user can try again.
            NavigationManager.NavigateTo(Urls.Index());
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            IsLoading = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsLayout>(0);
        // The sequence numbers 0 to 6 here and 7 to 37 in BuildContent are fixed per call site,
        // because Blazor's render diffing compares them, so they must stay constant when lines are
        // edited.
        builder.AddComponentParameter(1, "Title", Translation?.Mapper.GetValueOrDefault("setup.authTitle"));
        builder.AddComponentParameter(2, "OnOk", new Func<Task>(OnOk));
        builder.AddComponentParameter(3, "AllowOnEnter", false);
        builder.AddComponentParameter(4, "IsLoading", IsLoading);
        builder.AddComponentParameter(5, "IsLoadingChanged", EventCallback.Factory.Create<bool>(this, (Action<bool>)(value => IsLoading = value)));
        // BuildContent is passed as the layout's ChildContent fragment, so the radios render
        // inside SettingsLayout.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex flex-column gap-24px");

        builder.OpenElement(9, "div");
        builder.OpenElement(10, "label");
        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "radio");
        // Both radios share this name, so the browser lets only one of them be checked at a time.
        builder.AddAttribute(13, "name", "configureFirewall");
        builder.AddAttribute(14, "value", "Windows");
        // Both radios route their change event to OnChange, which stores the input's value
        // attribute.
        builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.AddAttribute(16, "checked", IsWindows);
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n                ");
        builder.AddContent(18, Translation?.Mapper.GetValueOrDefault("setup.windowsUsers"));
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n            ");
        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "ps-32px radio-helper-text");
        builder.AddContent(22, Translation?.Mapper.GetValueOrDefault("setup.windowsUsersDescription"));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(23, "\r\n        ");

        builder.OpenElement(24, "div");
        builder.OpenElement(25, "label");
        builder.OpenElement(26, "input");
        builder.AddAttribute(27, "type", "radio");
        builder.AddAttribute(28, "name", "configureFirewall");
        builder.AddAttribute(29, "value", "CyveTor");
        builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        // The second radio takes the opposite of IsWindows, so exactly one of the two starts
        // checked.
        builder.AddAttribute(31, "checked", !IsWindows);
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n                ");
        builder.AddContent(33, Translation?.Mapper.GetValueOrDefault("setup.cyveTorServerUsers"));
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n            ");
        builder.OpenElement(35, "p");
        builder.AddAttribute(36, "class", "ps-32px radio-helper-text");
        builder.AddContent(37, Translation?.Mapper.GetValueOrDefault("setup.cyveTorServerUsersDescription"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
