/*
 * Blazor setup page that collects a server name, credentials and two database names, then passes
 * them to a connection handler and navigates to the URL it returns. The newDb query flag chooses
 * between the create path and the existing-database path. Initialization loads translations and
 * reads the provider chosen earlier from shared setup state. An unsupported provider sends the
 * user back to provider selection. A static helper builds a key-value connection string from host,
 * port, database and credentials.
 */
using System.Data.Common;
using Oblatix.CyveTor.Server.Setup.Components;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

public partial class DatabaseSettings : ComponentBase
{
    /// <summary>
    /// Bound from the query string key newDb; when true, OnOk takes the create path and also sends
    /// the admin credentials from setup state.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "newDb")]
    public bool NewDatabase { get; set; }

    public Translation? Translation;
    public string CoreDbName = "";
    public string ReportsDbName = "";
    public bool WasFormValidated;
    public bool IsLoading;
    public string? ErrorMessage;
    public string Password = "";
    public string Username = "";
    public string ServerName { get; set; } = "";
    
    /// <summary>
    /// Created during initialization; OnOk replaces it once cancellation has been requested, so a
    /// new attempt starts with an uncancelled token.
    /// </summary>
    public CancellationTokenSource? CancellationTokenSource;
    
    [Inject] public NavigationManager NavigationManager { get; set; } = null!;
    [Inject] public ILogger<DatabaseSettings> Logger { get; set; } = null!;
    [Inject] public TranslationCache TranslationCache { get; set; } = null!;
    [Inject] public DatabaseConnectionHandler DatabaseConnectionHandler { get; set; } = null!;
    [Inject] public DatabaseSetupState DatabaseSetupState { get; set; } = null!;
    [Inject] public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; } = null!;

    private string? _databaseProvider;
    
    protected override async Task OnInitializedAsync()
    {
        IsLoading = true;
        await InvokeAsync(StateHasChanged);
        
        try
        {
            Translation = await TranslationCache.GetTranslationAsync();
            
            // Get database provider from state
            if (DatabaseSetupState.DatabaseProvider is not ("MsSql" or "PostgreSql"))
            {
                // The catch block matches this message text to redirect, so rewording it would
                // stop the redirect to provider selection.
                throw new InvalidOperationException($"Database provider not supported: {DatabaseSetupState.DatabaseProvider}");
            }
            
            _databaseProvider = DatabaseSetupState.DatabaseProvider;
            // With no server stored in state, MsSql defaults to "localhost" and PostgreSql to
            // "localhost:5432", with the port carried inside the server name.
            ServerName = DatabaseSetupState.ServerName ?? (DatabaseSetupState.DatabaseProvider == "MsSql" ? "localhost" : "localhost:5432");            
            CancellationTokenSource = new CancellationTokenSource();
            
            CoreDbName = DatabaseTypeFullName.CyveTorCore;
            ReportsDbName = DatabaseTypeFullName.CyveTorReports;
            Username = "cyvetoruser";
            
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);

            // Any other failure is only logged, and the page renders with whatever fields were set
            // before the exception.
            if (e.Message.Contains("Database provider not supported"))
            {
                NavigationManager.NavigateTo(Urls.DatabaseProviders());
                return;
            }
        }
        finally
        {
            IsLoading = false;
            // Runs even after the redirect's return, so loading is always cleared.
            await base.OnInitializedAsync();
        }
    }

    protected override bool ShouldRender()
    {
        // Forces a render while loading even if the base implementation declines.
        return base.ShouldRender() || IsLoading;
    }

    public async Task OnOk()
    {
        if (!IsFormValid())
        {
            return;
        }
        
        IsLoading = true;
        ErrorMessage = string.Empty;
        await InvokeAsync(StateHasChanged);
        
        try
        {
            // The null-forgiving operator relies on initialization having reached the token source
            // assignment.
            if (CancellationTokenSource!.IsCancellationRequested)
            {
                CancellationTokenSource = new CancellationTokenSource();
            }

            var connectionInfo = new DatabaseSetupConnectionInfo
            (
                _databaseProvider!,
                ServerName,
                Username,
                Password,
                CoreDbName,
                ReportsDbName
            );

            var url = NewDatabase
                ? await DatabaseConnectionHandler.HandleCreateDatabaseAndGetNavigationUrl(connectionInfo, DatabaseSetupState.AdminUsername!, DatabaseSetupState.AdminPassword!, CancellationTokenSource.Token)
                : await DatabaseConnectionHandler.HandleExistingDatabaseAndGetNavigationUrl(connectionInfo, CancellationTokenSource.Token);

            NavigationManager.NavigateTo(url);
        }
        catch (Exception e)
        {
            // Shows the failure as a translated message; navigation does not happen, so the user
            // stays on the form.
            ErrorMessage = ErrorMessageHelper.GetMessage(e, Translation!);
            Logger.LogError(e, e.Message);
        }
        finally
        {
            IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private bool IsFormValid()
    {
        // Stays true after the first submit, whatever the outcome.
        WasFormValidated = true;
        
        // Equal non-empty names, for example both "CyveTorCore", fail with a translated message.
        // Empty names skip this check and fail on the next line instead.
        if (!string.IsNullOrEmpty(CoreDbName) && !string.IsNullOrEmpty(ReportsDbName) && CoreDbName == ReportsDbName)
        {
            ErrorMessage = Translation?.Mapper.GetValueOrDefault("setup.namesOfDbCanNotBeIdentical");
            return false;
        }
        // All five fields must be non-empty; whitespace-only values still pass.
        return !string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(CoreDbName) && !string.IsNullOrEmpty(ReportsDbName) && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
    }
}

public static class PostgreSetupHelper
{
    public static string BuildConnectionString(string host, int port, string databaseName, string username, string password)
    {
        // The builder escapes values containing separators or quotes, so a password with a
        // semicolon cannot split the string into extra keys.
        var builder = new DbConnectionStringBuilder
        {
            ["Server"] = host,
            ["Port"] = port,
            ["Database"] = databaseName,
            ["User Id"] = username,
            ["Password"] = password
        };
        return builder.ConnectionString;
    }
}
