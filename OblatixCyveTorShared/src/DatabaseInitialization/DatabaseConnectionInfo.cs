using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Npgsql;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Startup;

namespace Oblatix.CyveTor.Shared.DatabaseInitialization;

/// <summary>
/// One database of the program: its key ("core", "reports"), provider (SQLite, PostgreSql, MsSql)
/// and connection string, and the few SQL forms that differ between the providers.
/// </summary>
public class DatabaseConnectionInfo
{
    public DatabaseConnectionInfo(string key, string provider, string connectionString)
    {
        Key = key;
        Provider = provider;
        ConnectionString = connectionString;
    }

    /// <summary>
    /// The database named by the settings (SQLite unless database.provider says otherwise); without
    /// a connection string, SQLite keeps it in the file {key}.db in the data folder.
    /// </summary>
    public static DatabaseConnectionInfo FromSettings(DynamicSettings settings, string key, string connectionStringSetting)
    {
        var provider = settings.Get<string?>("database.provider") ?? "SQLite";
        var connectionString = settings.Get<string?>(connectionStringSetting);

        if (string.IsNullOrEmpty(connectionString) && provider.Equals("SQLite", StringComparison.OrdinalIgnoreCase))
        {
            connectionString = $"Data Source={Path.Combine(HostEnvironment.DataFolder, key + ".db")}";
        }

        return new DatabaseConnectionInfo(key, provider, connectionString!);
    }

    public string Key { get; }

    public string Provider { get; }

    public string ConnectionString { get; }

    /// <summary>
    /// The type of a text column that is part of a key; MsSql cannot index unbounded text.
    /// </summary>
    public string KeyTextType => IsMsSql ? "NVARCHAR(450)" : "TEXT";

    public string TextType => IsMsSql ? "NVARCHAR(MAX)" : "TEXT";

    /// <summary>
    /// Reads all rows of a query, each through the given function.
    /// </summary>
    public async Task<T[]> QueryAsync<T>(string sql, Func<System.Data.Common.DbDataReader, T> read, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = CreateCommand(connection, sql, parameters);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

        var rows = new List<T>();
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            rows.Add(read(reader));
        }

        return rows.ToArray();
    }

    private bool IsMsSql => Provider.Equals("MsSql", StringComparison.OrdinalIgnoreCase);

    public async Task<DbConnection> OpenAsync(CancellationToken cancellationToken)
    {
        DbConnection connection = Provider.ToLowerInvariant() switch
        {
            "sqlite" => new SqliteConnection(ConnectionString),
            "postgresql" => new NpgsqlConnection(ConnectionString),
            "mssql" => new SqlConnection(ConnectionString),
            _ => throw new NotSupportedException($"Unknown database provider '{Provider}'.")
        };

        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return connection;
    }

    public string CreateTableIfMissing(string table, string columns)
    {
        return IsMsSql
            ? $"IF OBJECT_ID(N'{table}', N'U') IS NULL CREATE TABLE {table} ({columns})"
            : $"CREATE TABLE IF NOT EXISTS {table} ({columns})";
    }

    public async Task<int> ExecuteAsync(DbConnection connection, string sql, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
    {
        await using var command = CreateCommand(connection, sql, parameters);
        return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public DbCommand CreateCommand(DbConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;

        foreach (var (name, value) in parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        return command;
    }
}
