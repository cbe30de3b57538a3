/*
 * Checks what the program keeps in its data folder: the SQLite database files on a fresh start,
 * the default settings stored with them, settings that survive Restart, and a default-settings
 * migration that does not run again. StorageChecks holds checks that take the fixture as a
 * parameter, so the same assertions can be run against another fixture.
 */
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class StorageTests(ServerFixture server)
{
    [Fact]
    public void FreshStartCreatesTheSqliteDatabasesAndTheDefaultSettings()
    {
        // The fixture starts on an empty temporary folder, so these files were created by the
        // program's start-up.
        Assert.True(File.Exists(Path.Combine(server.DataFolder, "core.db")));
        Assert.True(File.Exists(Path.Combine(server.DataFolder, "reports.db")));
        StorageChecks.AssertDefaultSettingsStored(server);
    }

    [Fact]
    public Task SavedSettingsSurviveARestartAndUserValuesStayWithTheirUser() => StorageChecks.AssertSettingsPersistAsync(server);

    [Fact]
    public async Task DefaultSettingsMigrationRunsOnlyOnAFreshDatabase()
    {
        // Without stored client settings the migration would store them again, if it ran.
        var clientSettings = server.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<JToken>("clientSettings");
        // Removing the stored client settings makes a second run of the migration visible, because
        // it would store them again.
        await UpdateClientSettingsAsync(null);
        try
        {
            server.Restart();

            Assert.Equal(1, server.Resolve<DatabaseUpgrades>().Get("core", "Document").FromVersion);
            // Still null after the restart, so the migration did not run on an existing database.
            Assert.Null(server.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<JToken>("clientSettings"));
        }
        finally
        {
            // Puts the value back because AssertDefaultSettingsStored expects clientSettings to be
            // present.
            await UpdateClientSettingsAsync(clientSettings);
        }
    }

    /// <summary>
    /// A null value removes the clientSettings entry from the global scope.
    /// </summary>
    private async Task UpdateClientSettingsAsync(JToken? value)
    {
        using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        updater.Update("clientSettings", value);
        await updater.CommitAsync();
    }
}

/// <summary>
/// The storage jobs, run the same way on each database provider.
/// </summary>
public static class StorageChecks
{
    public static void AssertDefaultSettingsStored(ServerFixture server)
    {
        var snapshot = server.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope();
        Assert.Equal(ActiveTimeSource.UserControlled, snapshot.Get<ServerActiveTimeSettings>("workTime.activeTime").Source);
        Assert.NotNull(snapshot.Get<object>("clientSettings"));
    }

    public static async Task AssertSettingsPersistAsync(ServerFixture server)
    {
        var settings = server.Resolve<GlobalAppSettings>();
        using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Update("display.dateFormat", "yyyy.MM.dd");
            await updater.CommitAsync();
        }

        // User 7's scope gets a language of its own; no user with that id needs to exist.
        using (var updater = await settings.GetUpdaterAsync(SettingsScopes.User(7)))
        {
            updater.Update("display.language", "de");
            await updater.CommitAsync();
        }

        server.Restart();
        // Resolved again after Restart so that the reads come from the restarted program.
        settings = server.Resolve<GlobalAppSettings>();

        Assert.Equal("yyyy.MM.dd", settings.GetSnapshotForGlobalScope().Get<string>("display.dateFormat"));
        // User 7 has no date format of its own and sees the global one.
        Assert.Equal("yyyy.MM.dd", settings.GetSnapshot(SettingsScopes.User(7)).Get<string>("display.dateFormat"));
        Assert.Equal("de", settings.GetSnapshot(SettingsScopes.User(7)).Get<string>("display.language"));
        // The language stays with user 7: user 8 and the global scope both have none.
        Assert.Null(settings.GetSnapshot(SettingsScopes.User(8)).Get<string>("display.language"));
        Assert.Null(settings.GetSnapshotForGlobalScope().Get<string>("display.language"));
    }
}
