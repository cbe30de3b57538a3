using Npgsql;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// The program on the PostgreSQL server that .ci/run starts (CYVETOR_TEST_POSTGRES, by default
/// the role cyvetor on 127.0.0.1), with two new databases of its own.
/// </summary>
public class PostgreSqlServerFixture() : ServerFixture(Settings())
{
    private static readonly string Server = Environment.GetEnvironmentVariable("CYVETOR_TEST_POSTGRES")
                                            ?? "Host=127.0.0.1;Username=cyvetor;Password=cyvetor";

    private static readonly string[] Databases = [$"cyvetor_core_{Guid.NewGuid():N}", $"cyvetor_reports_{Guid.NewGuid():N}"];

    private static string Settings()
    {
        Execute(Databases.Select(d => $"CREATE DATABASE {d}"));
        return $"""
                "database.provider": "PostgreSql",
                "database.connectionString": "{Server};Database={Databases[0]}",
                "reporting.database.connectionString": "{Server};Database={Databases[1]}"
                """;
    }

    public override void Dispose()
    {
        base.Dispose();
        NpgsqlConnection.ClearAllPools();
        Execute(Databases.Select(d => $"DROP DATABASE {d}"));
    }

    public static long CountTables(int database)
    {
        using var connection = new NpgsqlConnection($"{Server};Database={Databases[database]}");
        connection.Open();
        using var command = new NpgsqlCommand("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public'", connection);
        return (long) command.ExecuteScalar()!;
    }

    private static void Execute(IEnumerable<string> statements)
    {
        using var connection = new NpgsqlConnection($"{Server};Database=postgres");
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
        Assert.True(PostgreSqlServerFixture.CountTables(0) >= 2);
        Assert.Equal(1, PostgreSqlServerFixture.CountTables(1));
        StorageChecks.AssertDefaultSettingsStored(server);
        await StorageChecks.AssertSettingsPersistAsync(server);
    }
}
