/*
 * Drives the database step of setup. Creating databases first opens an administrator connection
 * through the chosen provider, then continues down the same path used for existing databases. That
 * path builds a DynamicSettings with the provider name and two connection strings, then opens each
 * database once as a test. Only after both open does it run the write callback, which commits the
 * values to the settings file; it then returns the setup index address.
 */
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

/// <summary>
/// Connects the server to its databases: creates them, or checks that existing ones can be
/// reached, then writes the provider and both connection strings to the settings file. The
/// server uses them from its next start.
/// </summary>
public class DatabaseConnectionHandler(DatabaseServiceProviderFactory databaseServiceProviderFactory, SettingsFileUpdater settingsFileUpdater)
{
    public async Task<string> HandleCreateDatabaseAndGetNavigationUrl(DatabaseSetupConnectionInfo connectionInfo, string? adminUsername, string? adminPassword, CancellationToken cancellationToken)
    {
        // This container is disposed before the second half runs, and that half builds its own
        // container from the same provider name.
        using (var services = databaseServiceProviderFactory.Create(connectionInfo.Provider))
        {
            var provider = services.GetRequiredService<ISetupDatabaseProvider>();
            // The administrator connection may use Windows authentication when no user name is
            // given, and it is disposed when this block ends.
            await using var adminConnection = await provider.OpenConnectionAsync(connectionInfo.ServerName, adminUsername, adminPassword, cancellationToken).ConfigureAwait(false);
            await provider.CreateLoginAndDatabasesAsync(adminConnection, connectionInfo, cancellationToken).ConfigureAwait(false);
        }

        return await HandleExistingDatabaseAndGetNavigationUrl(connectionInfo, cancellationToken).ConfigureAwait(false);
    }

    public Task<string> HandleExistingDatabaseAndGetNavigationUrl(DatabaseSetupConnectionInfo connectionInfo, CancellationToken cancellationToken)
    {
        using var services = databaseServiceProviderFactory.Create(connectionInfo.Provider);
        var provider = services.GetRequiredService<ISetupDatabaseProvider>();
        var settings = new DynamicSettings()
            .Update("database.provider", connectionInfo.Provider)
            .Update("database.connectionString", provider.BuildConnectionString(connectionInfo.ServerName, connectionInfo.CoreDbName, connectionInfo.Username, connectionInfo.Password))
            .Update("reporting.database.connectionString", provider.BuildConnectionString(connectionInfo.ServerName, connectionInfo.ReportsDbName, connectionInfo.Username, connectionInfo.Password));

        // The callback writes the three values to the settings file only
        // (UpdateOptions.SingleFile) and commits them together; it runs only after both test
        // connections have opened.
        return HandleExistingDatabaseAndGetNavigationUrl(settings, async ct =>
        {
            using var updater = await settingsFileUpdater.GetUpdaterAsync(ct).ConfigureAwait(false);
            settings.Each(setting => updater.Update(setting.Key, setting.Value, UpdateOptions.SingleFile));
            await updater.CommitAsync(ct).ConfigureAwait(false);
        }, cancellationToken);
    }

    /// <summary>
    /// Opens both databases of the settings, and only then writes the settings.
    /// </summary>
    public async Task<string> HandleExistingDatabaseAndGetNavigationUrl(DynamicSettings settings, Func<CancellationToken, Task> writeSettings, CancellationToken cancellationToken = default)
    {
        // Pairs each database key with its connection-string setting. An exception from opening
        // either database propagates, and then no settings are written. Each connection is
        // disposed at once, since it serves only as a check.
        foreach (var (key, setting) in new[] { ("core", "database.connectionString"), ("reports", "reporting.database.connectionString") })
        {
            await using var connection = await DatabaseConnectionInfo.FromSettings(settings, key, setting).OpenAsync(cancellationToken).ConfigureAwait(false);
        }

        await writeSettings(cancellationToken).ConfigureAwait(false);
        // Sends the browser back to the setup index at "/setup".
        return Urls.Index();
    }
}
