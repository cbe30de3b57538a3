/*
 * A Blazor setup page that collects the database server name and administrator credentials, checks
 * them by opening a real connection, and saves them into the shared DatabaseSetupState before
 * moving on to the database settings page. OnInitializedAsync fills the fields from that state,
 * using provider-specific defaults where nothing is saved yet. BuildRenderTree and BuildContent
 * bind the inputs directly to the public fields. OnOk validates the form, calls
 * TestConnectionAsync, and writes the values back only when the connection opens. IsLoading,
 * ErrorMessage and WasFormValidated are the state the markup reads to show a spinner, an error
 * paragraph and the red error classes.
 */
using Oblatix.CyveTor.Server.Setup.Components;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

[Route("/databaseAdminCredentials")]
public class DatabaseAdministratorCredentials : ComponentBase
{
    /// <summary>
    /// Stays null until the await in OnInitializedAsync finishes, so every render path reads it
    /// with ?. and can render before translations arrive.
    /// </summary>
    public Translation Translation;
    /// <summary>
    /// Set on the first OK click and never reset. Until then, empty fields are not marked with the
    /// error class.
    /// </summary>
    public bool WasFormValidated;

    /// <summary>
    /// Holds "Windows", "Database" or null. When it is "Windows", OnOk treats the username and
    /// password as null.
    /// </summary>
    public string AuthenticationType;
    public string ServerName;
    public string AdminPassword;
    public string AdminUsername;

    /// <summary>
    /// Passed to the layout, and ShouldRender also forces a render while it is true.
    /// </summary>
    public bool IsLoading = false;
    public string ErrorMessage;

    /// <summary>
    /// Its token is handed to the connection test in OnOk.
    /// </summary>
    public CancellationTokenSource CancellationTokenSource;

    [Inject]
    public NavigationManager NavigationManager { get; set; }
    [Inject]
    public ILogger<DatabaseAdministratorCredentials> Logger { get; set; }
    [Inject]
    public TranslationCache TranslationCache { get; set; }
    [Inject]
    public DatabaseServiceProviderFactory DatabaseServiceProviderFactory { get; set; }
    [Inject]
    public DatabaseSetupState DatabaseSetupState { get; set; }
    /// <summary>
    /// Used only to decide whether the footer shows a cancel button.
    /// </summary>
    [Inject]
    public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // The loading state is rendered before the translation lookup is awaited, so the page
        // shows a spinner instead of blank labels.
        IsLoading = true;
        await InvokeAsync(StateHasChanged);

        CancellationTokenSource = new();

        Translation = await TranslationCache.GetTranslationAsync();

        // Windows authentication is preselected only for MsSql on a Windows host. Otherwise
        // AuthenticationType stays null, so the form always requires a username and password.
        if (DatabaseSetupState.DatabaseProvider == "MsSql" && SystemInfo.Current.IsWindows())
        {
            AuthenticationType = "Windows";
        }

        // Saved values win, so returning to this page keeps earlier input. With nothing saved,
        // MsSql gets "localhost" and any other provider gets "localhost:5432".
        ServerName = DatabaseSetupState.ServerName ?? (DatabaseSetupState.DatabaseProvider == "MsSql" ? "localhost" : "localhost:5432");
        // When no username is saved, MsSql starts with an empty username and any other provider
        // starts with "postgres".
        AdminUsername = DatabaseSetupState.AdminUsername ?? (DatabaseSetupState.DatabaseProvider == "MsSql" ? "" : "postgres");
        // There is no default password, so this stays null unless one was saved.
        AdminPassword = DatabaseSetupState.AdminPassword;
        IsLoading = false;

        await base.OnInitializedAsync();
    }

    protected override bool ShouldRender()
    {
        // Rendering also happens whenever IsLoading is true, on top of the base behaviour.
        return base.ShouldRender() || IsLoading;
    }

    private async Task OnOk()
    {
        // An invalid form returns before any loading state or connection attempt. IsFormValid has
        // already turned on the error highlighting.
        if (IsFormValid() == false)
        {
            return;
        }

        IsLoading = true;
        // Clears the previous failure so a stale message disappears while the new test runs.
        ErrorMessage = string.Empty;
        await InvokeAsync(StateHasChanged);

        try
        {
            // With Windows authentication, null credentials are both tested and stored. The saved
            // state then marks integrated authentication by their absence.
            var adminUsername = AuthenticationType == "Windows" ? null : AdminUsername;
            var adminPassword = AuthenticationType == "Windows" ? null : AdminPassword;
            // A failed connection throws and jumps to the catch block, so DatabaseSetupState keeps
            // its old values.
            await TestConnectionAsync(DatabaseSetupState.DatabaseProvider, ServerName, adminUsername, adminPassword, CancellationTokenSource.Token);

            // These values are written back only after a connection has actually opened with them.
            DatabaseSetupState.ServerName = ServerName;
            DatabaseSetupState.AdminUsername = adminUsername;
            DatabaseSetupState.AdminPassword = adminPassword;

            NavigationManager.NavigateTo(Urls.DatabaseSettings());
        }
        catch (Exception ex)
        {
            // The translated message is rendered by BuildContent under the form.
            ErrorMessage = ErrorMessageHelper.GetMessage(ex, Translation);
            Logger.LogError(ex, null);
        }
        finally
        {
            // Runs after both success and failure, so the loading state never stays on.
            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private bool IsFormValid()
    {
        // The render request is not awaited. It only makes sure the error classes that depend on
        // this flag show up.
        WasFormValidated = true;
        InvokeAsync(StateHasChanged);
        // The form is valid when a server name is present and either both credentials are filled
        // or Windows authentication is chosen with MsSql. For example, "localhost" with MsSql,
        // "Windows" and an empty username is valid, while "localhost" with "Database" and an empty
        // password is not.
        return
            string.IsNullOrEmpty(ServerName) == false
            && ((string.IsNullOrEmpty(AdminUsername) == false && string.IsNullOrEmpty(AdminPassword) == false)
            || (AuthenticationType == "Windows" && DatabaseSetupState.DatabaseProvider == "MsSql"));
    }

    /// <summary>
    /// A normal return means success. A provider-specific service provider is created, its
    /// ISetupDatabaseProvider opens a connection, and both are disposed at once. Any exception
    /// reaches the caller.
    /// </summary>
    public async Task TestConnectionAsync(string databaseProvider, string serverName, string username, string password, CancellationToken cancellationToken = default)
    {
        using var databaseServiceProvider = DatabaseServiceProviderFactory.Create(databaseProvider);
        using var connection = await databaseServiceProvider.GetRequiredService<ISetupDatabaseProvider>().OpenConnectionAsync(serverName, username, password, cancellationToken).ConfigureAwait(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers must stay fixed for each code location so the renderer can diff. The
        // footer fragment uses 81 to continue after the 10–80 range that BuildContent uses.
        builder.OpenComponent<SettingsLayout>(0);
        builder.AddComponentParameter(1, "Title", Translation?.Mapper.GetValueOrDefault("setup.databaseTitle"));
        builder.AddComponentParameter(2, "OnOk", new Func<Task>(OnOk));
        builder.AddComponentParameter(3, "ShowOkButton", false);
        builder.AddComponentParameter(4, "BackUrl", Urls.DatabaseProviders(""));
        builder.AddComponentParameter(5, "OffsetAdditionalButtons", true);
        // If Translation is null, the string concatenation treats the null parts as empty, leaving
        // only the help-link markup.
        builder.AddComponentParameter(6, "Description",
            Translation?.Mapper.GetValueOrDefault("setup.databaseProviderDescription")
            + "<br/><br/><a href=\"https://docs.vendor.example/server/on-premise-installation/setup/before-installing#which-database-to-choose\" target=\"_blank\" style=\"height: fit-content;\">"
            + Translation?.Mapper.GetValueOrDefault("setup.helpMeChoose")
            + "</a>");
        builder.AddComponentParameter(7, "IsLoading", IsLoading);
        // Lets the layout write its own loading changes back into this page's IsLoading.
        builder.AddComponentParameter(8, "IsLoadingChanged", EventCallback.Factory.Create<bool>(this, value => { IsLoading = value; }));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildContent);
        builder.AddAttribute(81, "AdditionalFooterButtons", (RenderFragment)BuildFooterButtons);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        // Credentials are disabled only for MsSql with Windows authentication, which matches the
        // second branch of IsFormValid.
        var credentialsDisabled = DatabaseSetupState.DatabaseProvider == "MsSql" && AuthenticationType == "Windows";

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "d-flex flex-column gap-24px");

        builder.OpenElement(12, "label");
        builder.AddContent(13, Translation?.Mapper.GetValueOrDefault("setup.serverName"));
        builder.AddMarkupContent(14, "\r\n                ");
        builder.OpenElement(15, "input");
        builder.AddAttribute(16, "type", "text");
        builder.AddAttribute(17, "placeholder", "e.g. 127.0.0.1:5432");
        // The field turns red only after a validation attempt and only while it is empty.
        builder.AddAttribute(18, "class", string.IsNullOrEmpty(ServerName) && WasFormValidated ? "error" : "");
        builder.AddAttribute(19, "value", BindConverter.FormatValue(ServerName));
        // The binder together with SetUpdatesAttributeName gives two-way binding: a browser change
        // event writes the field, and the next render writes the value back.
        builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, value => { ServerName = value; }, ServerName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n            ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "alert-box warning-alert");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "flex-1");
        builder.OpenComponent<Icon>(26);
        builder.AddComponentParameter(27, "Name", "alert-triangle");
        builder.AddComponentParameter(28, "Color", "var(--yellow-900)");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n                ");
        builder.OpenElement(30, "p");
        builder.AddContent(31, Translation?.Mapper.GetValueOrDefault("setup.dbAdminCredentialsDescription"));
        builder.CloseElement();
        builder.CloseElement();

        // The authentication choice is offered only on Windows with MsSql. Elsewhere
        // AuthenticationType stays null, so a username and password are required.
        if (SystemInfo.Current.IsWindows() && DatabaseSetupState.DatabaseProvider == "MsSql")
        {
            builder.OpenElement(32, "label");
            builder.AddContent(33, Translation?.Mapper.GetValueOrDefault("setup.authType"));
            builder.AddMarkupContent(34, "\r\n                    ");
            builder.OpenElement(35, "select");
            builder.AddAttribute(36, "class", string.IsNullOrEmpty(AuthenticationType) && WasFormValidated ? "error" : "");
            builder.AddAttribute(37, "value", BindConverter.FormatValue(AuthenticationType));
            builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, value => { AuthenticationType = value; }, AuthenticationType));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value", "Windows");
            // The static selected attribute marks Windows as the browser's initial choice. The
            // bound value attribute above is still what the renderer keeps in sync.
            builder.AddAttribute(41, "selected", "selected");
            builder.AddContent(42, Translation?.Mapper.GetValueOrDefault("setup.windowsAuth"));
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                        ");
            builder.OpenElement(44, "option");
            builder.AddAttribute(45, "value", "Database");
            builder.AddContent(46, Translation?.Mapper.GetValueOrDefault("setup.dbAuth"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(47, "label");
        builder.AddContent(48, Translation?.Mapper.GetValueOrDefault("setup.adminUsername"));
        builder.AddMarkupContent(49, "\r\n                ");
        builder.OpenElement(50, "input");
        builder.AddAttribute(51, "type", "text");
        builder.AddAttribute(52, "autocomplete", "new-password");
        builder.AddAttribute(53, "placeholder", "Username");
        builder.AddAttribute(54, "disabled", credentialsDisabled);
        // Missing credentials are flagged only when Windows authentication is not chosen, which
        // mirrors the validation rule.
        builder.AddAttribute(55, "class", AuthenticationType != "Windows" && string.IsNullOrEmpty(AdminUsername) && WasFormValidated ? "error" : "");
        builder.AddAttribute(56, "value", BindConverter.FormatValue(AdminUsername));
        builder.AddAttribute(57, "onchange", EventCallback.Factory.CreateBinder(this, value => { AdminUsername = value; }, AdminUsername));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(58, "\r\n            ");

        builder.OpenElement(59, "label");
        builder.AddContent(60, Translation?.Mapper.GetValueOrDefault("setup.adminPassword"));
        builder.AddMarkupContent(61, "\r\n                ");
        builder.OpenElement(62, "input");
        builder.AddAttribute(63, "type", "password");
        builder.AddAttribute(64, "autocomplete", "new-password");
        builder.AddAttribute(65, "placeholder", "Password");
        builder.AddAttribute(66, "disabled", credentialsDisabled);
        // The password-input class is kept in both branches, and only the error class comes and
        // goes.
        builder.AddAttribute(67, "class", AuthenticationType != "Windows" && string.IsNullOrEmpty(AdminPassword) && WasFormValidated ? "error password-input" : "password-input");
        builder.AddAttribute(68, "value", BindConverter.FormatValue(AdminPassword));
        builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, value => { AdminPassword = value; }, AdminPassword));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n            ");

        builder.OpenElement(71, "label");
        builder.OpenElement(72, "input");
        builder.AddAttribute(73, "type", "checkbox");
        // This string becomes a plain HTML onclick attribute, so the browser runs a script
        // function named showPassword rather than a .NET callback.
        builder.AddAttribute(74, "onclick", "showPassword()");
        builder.AddAttribute(75, "disabled", credentialsDisabled);
        builder.CloseElement();
        builder.AddMarkupContent(76, "\r\n                ");
        builder.AddContent(77, Translation?.Mapper.GetValueOrDefault("showPassword"));
        builder.CloseElement();

        // The error paragraph appears only after OnOk has caught an exception and stored a
        // message.
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(78, "p");
            builder.AddAttribute(79, "class", "input-error-message");
            builder.AddContent(80, ErrorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildFooterButtons(RenderTreeBuilder builder)
    {
        // The cancel button, which returns to the index page, appears only when the setup database
        // provider is already initialized.
        if (SetupDatabaseServiceProvider.IsInitialized)
        {
            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "class", "btn btn-green-border");
            builder.AddAttribute(84, "onclick", (Action)(() => NavigationManager.NavigateTo(Urls.Index())));
            builder.AddContent(85, Translation?.Mapper.GetValueOrDefault("cancel"));
            builder.CloseElement();
        }
    }
}
