/*
 * Runs the server on a real PostgreSQL instance and walks through its database setup pages.
 * PostgreSqlServerFixture creates two databases with unique names before the base ServerFixture
 * starts. On dispose it drops them, along with any database the setup tests record in
 * CreatedDatabases. Tests in the PostgreSql collection share one fixture. The setup tests render
 * the setup pages with bUnit, fill them in and check both the stored settings file and the
 * databases, then restore the original settings in finally so later tests still find the fixture's
 * databases.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// The program on the PostgreSQL server that .ci/run starts (CYVETOR_TEST_POSTGRES, by default
/// the role cyvetor on 127.0.0.1), with two new databases of its own.
/// </summary>
public class PostgreSqlServerFixture() : ServerFixture(Settings())
{
    /// <summary>
    /// A connection string without a database name. Each use appends Database=... for its target.
    /// </summary>
    public static readonly string Server = Environment.GetEnvironmentVariable("CYVETOR_TEST_POSTGRES")
                                           ?? "Host=127.0.0.1;Username=cyvetor;Password=cyvetor";

    /// <summary>
    /// GUIDs formatted with N have no hyphens, so the names work as unquoted identifiers and each
    /// run gets databases of its own.
    /// </summary>
    public static readonly string[] Databases = [$"cyvetor_core_{Guid.NewGuid():N}", $"cyvetor_reports_{Guid.NewGuid():N}"];

    /// <summary>
    /// Databases that the setup tests create as postgres (password postgres), dropped at the end.
    /// </summary>
    public List<string> CreatedDatabases { get; } = [];

    private static string Settings()
    {
        // Runs while the base constructor's argument is computed, so the databases exist before
        // the server starts on them. The static fields above are already set, because the type
        // initializer runs before any static method.
        Execute(Databases.Select(d => $"CREATE DATABASE {d}"));
        // The returned entries point the core database at Databases[0] and reporting at
        // Databases[1].
        return $"""
                "database.provider": "PostgreSql",
                "database.connectionString": "{Server};Database={Databases[0]}",
                "reporting.database.connectionString": "{Server};Database={Databases[1]}"
                """;
    }

    public override void Dispose()
    {
        // The server is stopped first and pooled Npgsql connections are cleared next, because
        // PostgreSQL refuses to drop a database that still has open connections.
        base.Dispose();
        NpgsqlConnection.ClearAllPools();
        Execute(Databases.Select(d => $"DROP DATABASE {d}"));
        // Setup-test databases are dropped as postgres with FORCE, which ends any remaining
        // sessions. IF EXISTS covers a test that stopped before creating them, and the quotes keep
        // the mixed-case names from being folded to lowercase.
        Execute(CreatedDatabases.Select(d => $"DROP DATABASE IF EXISTS \"{d}\" WITH (FORCE)"), "Host=127.0.0.1;Username=postgres;Password=postgres");
    }

    /// <summary>
    /// Index 0 is the core database and 1 the reporting one.
    /// </summary>
    public static long CountTables(int database) => CountTables(Databases[database]);

    public static long CountTables(string database)
    {
        using var connection = new NpgsqlConnection($"Host=127.0.0.1;Username=postgres;Password=postgres;Database={database}");
        connection.Open();
        // Counts only tables in the public schema.
        using var command = new NpgsqlCommand("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public'", connection);
        return (long) command.ExecuteScalar()!;
    }

    private static void Execute(IEnumerable<string> statements, string? server = null)
    {
        // Connects to the postgres maintenance database, since the target databases either do not
        // exist yet or are about to be dropped.
        using var connection = new NpgsqlConnection($"{server ?? Server};Database=postgres");
        connection.Open();
        foreach (var statement in statements)
        {
            using var command = new NpgsqlCommand(statement, connection);
            command.ExecuteNonQuery();
        }
    }
}

[CollectionDefinition(Name)]
public class PostgreSqlCollection : ICollectionFixture<PostgreSqlServerFixture>
{
    public const string Name = "PostgreSql";
}

[Collection(PostgreSqlCollection.Name)]
public class PostgreSqlTests(PostgreSqlServerFixture server)
{
    [Fact]
    public async Task StartOnPostgreSqlCreatesBothDatabasesAndKeepsSettings()
    {
        // After start the reporting database must hold exactly two tables and the core one at
        // least two. The settings checks then run against this PostgreSQL store.
        Assert.True(PostgreSqlServerFixture.CountTables(0) >= 2);
        Assert.Equal(2, PostgreSqlServerFixture.CountTables(1));
        StorageChecks.AssertDefaultSettingsStored(server);
        await StorageChecks.AssertSettingsPersistAsync(server);
    }
}

[Collection(PostgreSqlCollection.Name)]
public class PostgreSqlSetupTests(PostgreSqlServerFixture server)
{
    [Fact]
    public void NewDatabasesAreCreatedAndTheServerRunsOnThemAfterARestart()
    {
        var settingsFile = server.Resolve<SettingsFileUpdater>();
        var original = settingsFile.GetSnapshot().GetDynamicSettings();
        var core = $"SetupCore{Guid.NewGuid():N}";
        var reports = $"SetupReports{Guid.NewGuid():N}";
        // The new names are recorded before the pages run, so Dispose drops them even if the test
        // fails midway.
        server.CreatedDatabases.AddRange([core, reports]);
        using var context = SetupPages.CreateContext();
        var navigation = context.Services.GetRequiredService<NavigationManager>();
        try
        {
            var providers = context.Render<DatabaseProviders>();
            // Choosing PostgreSql and then "new database" must lead to the administrator
            // credentials page.
            providers.WaitForElement("input[value='PostgreSql']").Change("PostgreSql");
            providers.Find("button.new-database").Click();
            Assert.EndsWith("/databaseAdminCredentials", navigation.Uri);

            var credentials = context.Render<DatabaseAdministratorCredentials>();
            credentials.WaitForElements("input[type=text]")[0].Change("127.0.0.1:5432");
            credentials.FindAll("input[type=text]")[1].Change("postgres");
            credentials.Find("input[type=password]").Change("wrong-password");
            credentials.Find("button.next").Click();
            // A wrong password must show PostgreSQL's authentication error in the page's error
            // message instead of moving on.
            credentials.WaitForAssertion(() => Assert.Contains("password authentication failed", credentials.Find(".input-error-message").TextContent));

            // These later events go through InvokeAsync so they run on the renderer's dispatcher.
            // Wait blocks this synchronous test until each one completes.
            credentials.InvokeAsync(() => credentials.Find("input[type=password]").Change("postgres")).Wait();
            credentials.InvokeAsync(() => credentials.Find("button.next").Click()).Wait();
            credentials.WaitForAssertion(() => Assert.EndsWith("/databaseSettings?newDb=true", navigation.Uri));

            var settings = context.Render<DatabaseSettings>();
            var inputs = settings.WaitForElements("input[type=text]");
            // Text input 1 takes the core database name and input 2 the reports name, and the
            // password input sets the new database user's password. Creating the databases can
            // take a while, hence the 30-second wait for /setup.
            inputs[1].Change(core);
            settings.FindAll("input[type=text]")[2].Change(reports);
            settings.Find("input.password-input").Change("CyveTor-User-Pass-1");
            settings.Find("button.finish").Click();
            settings.WaitForAssertion(() => Assert.EndsWith("/setup", navigation.Uri), TimeSpan.FromSeconds(30));

            Assert.Equal("PostgreSql", settingsFile.GetSnapshot().GetDatabaseProvider());
            Assert.Contains(core, settingsFile.GetSnapshot().Get<string>("database.connectionString"));

            // After a restart the server must run on the new core database. The checks are a null
            // FromVersion for the core Document upgrade and at least two tables there.
            server.Restart();

            Assert.Null(server.Resolve<DatabaseUpgrades>().Get("core", "Document").FromVersion);
            Assert.True(PostgreSqlServerFixture.CountTables(core) >= 2);
        }
        finally
        {
            // The settings are put back and the server restarted so the other tests in the
            // collection run on the fixture's databases again.
            SetupPages.RestoreSettingsFile(settingsFile, original);
            server.Restart();
        }
    }

    [Fact]
    public void ExistingDatabasesAreConnectedAndConnectionStringsThatCannotConnectAreRejected()
    {
        var settingsFile = server.Resolve<SettingsFileUpdater>();
        var original = settingsFile.GetSnapshot().GetDynamicSettings();
        using var context = SetupPages.CreateContext();
        var navigation = context.Services.GetRequiredService<NavigationManager>();
        try
        {
            var providers = context.Render<DatabaseProviders>();
            providers.WaitForElement("input[value='PostgreSql']").Change("PostgreSql");
            // The existing-database path goes straight to the settings page, with no credentials
            // step.
            providers.Find("button.existing-database").Click();

            var settings = context.Render<DatabaseSettings>();
            var inputs = settings.WaitForElements("input[type=text]");
            // Inputs 0 to 3 are host and port, core database, reports database and user name. Here
            // they are filled with the fixture's own databases and the cyvetor role.
            inputs[0].Change("127.0.0.1:5432");
            settings.FindAll("input[type=text]")[1].Change(PostgreSqlServerFixture.Databases[0]);
            settings.FindAll("input[type=text]")[2].Change(PostgreSqlServerFixture.Databases[1]);
            settings.FindAll("input[type=text]")[3].Change("cyvetor");
            settings.Find("input.password-input").Change("cyvetor");
            settings.Find("button.finish").Click();
            settings.WaitForAssertion(() => Assert.EndsWith("/setup", navigation.Uri), TimeSpan.FromSeconds(30));
            var coreString = settingsFile.GetSnapshot().Get<string>("database.connectionString");
            Assert.Contains(PostgreSqlServerFixture.Databases[0], coreString);

            var connectionStrings = context.Render<ConnectionStrings>();
            var coreInput = connectionStrings.WaitForElements("input[type=text]")[0];
            Assert.Equal(coreString, coreInput.GetAttribute("value"));
            // Input raises the input event rather than change. The edited string names a database
            // that does not exist, so pressing OK must show an error naming it and leave the
            // stored connection string unchanged.
            coreInput.Input(coreString.Replace(PostgreSqlServerFixture.Databases[0], "no_such_database"));
            connectionStrings.Find(".footer button.ok").Click();
            connectionStrings.WaitForAssertion(() => Assert.Contains("no_such_database", connectionStrings.Find(".text-danger").TextContent));
            Assert.Equal(coreString, settingsFile.GetSnapshot().Get<string>("database.connectionString"));
        }
        finally
        {
            // Only the settings file is restored here, since this test never restarted the server
            // onto other databases.
            SetupPages.RestoreSettingsFile(settingsFile, original);
        }
    }
}
