/*
 * Stores and fetches JSON documents by string id in per-type tables of one database, with
 * DatabaseConnectionInfo supplying connections, parameters and the provider's table syntax. Each
 * of the four read, save and delete methods first calls EnsureTableAsync. That method runs the
 * create statement once per table name for this instance and remembers the name in a shared set.
 * Each call then opens its own connection. InitializeAsync only records this store's schema
 * version in DatabaseUpgrades and creates no document tables.
 */
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// JSON documents in the core database, one table for each document type (Document_{type}), each
/// row an id and its JSON. Tables are created when the type is first used.
/// </summary>
public class DocumentDatabase
{
    /// <summary>
    /// The kind under which DatabaseUpgrades keeps this store's schema version, paired with the
    /// connection key.
    /// </summary>
    public const string DbKind = "Document";
    private const int Version = 1;

    private readonly DatabaseConnectionInfo _connectionInfo;
    /// <summary>
    /// Table names this instance has already created; every read and write of the set locks on the
    /// set itself.
    /// </summary>
    private readonly HashSet<string> _createdTables = new();

    public DocumentDatabase(DatabaseConnectionInfo connectionInfo)
    {
        _connectionInfo = connectionInfo;
    }

    public string ConnectionInfoKey => _connectionInfo.Key;

    /// <summary>
    /// The core database, for the data kept in plain tables beside the documents.
    /// </summary>
    public DatabaseConnectionInfo ConnectionInfo => _connectionInfo;

    public Task InitializeAsync(DatabaseUpgrades databaseUpgrades, CancellationToken cancellationToken)
    {
        // Creates the version table if needed and records version 1 for this kind; when no row
        // existed before, DatabaseUpgrades.Get later reports FromVersion null.
        return databaseUpgrades.UpgradeAsync(_connectionInfo, DbKind, Version, cancellationToken);
    }

    public async Task<T[]> GetAllAsync<T>(string documentType, CancellationToken cancellationToken)
    {
        var table = await EnsureTableAsync(documentType, cancellationToken).ConfigureAwait(false);
        await using var connection = await _connectionInfo.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = _connectionInfo.CreateCommand(connection, $"SELECT Content FROM {table}");
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

        var documents = new List<T>();
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // Each Content value was written by SaveAsync with the same JSON settings, so it reads
            // back into T.
            documents.Add(JsonConvert.DeserializeObject<T>(reader.GetString(0), JsonSettings.Default)!);
        }

        return documents.ToArray();
    }

    public async Task<T?> GetAsync<T>(string documentType, string id, CancellationToken cancellationToken)
    {
        var table = await EnsureTableAsync(documentType, cancellationToken).ConfigureAwait(false);
        await using var connection = await _connectionInfo.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = _connectionInfo.CreateCommand(connection, $"SELECT Content FROM {table} WHERE Id = @id", ("@id", id));
        // A missing row gives null from ExecuteScalarAsync, and DBNull fails the string cast, so
        // both end as default(T).
        var content = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) as string;

        return content == null ? default : JsonConvert.DeserializeObject<T>(content, JsonSettings.Default);
    }

    public async Task SaveAsync<T>(string documentType, string id, T document, CancellationToken cancellationToken)
    {
        var table = await EnsureTableAsync(documentType, cancellationToken).ConfigureAwait(false);
        await using var connection = await _connectionInfo.OpenAsync(cancellationToken).ConfigureAwait(false);
        // The delete and insert make a replace that runs the same on all three providers. Both
        // commands are bound to the transaction. If the insert fails, the commit is never reached,
        // and disposing the transaction rolls back the delete, so the previous row stays.
        await using var transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        await using var delete = _connectionInfo.CreateCommand(connection, $"DELETE FROM {table} WHERE Id = @id", ("@id", id));
        delete.Transaction = transaction;
        await delete.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        await using var insert = _connectionInfo.CreateCommand(connection, $"INSERT INTO {table} (Id, Content) VALUES (@id, @content)",
            ("@id", id), ("@content", JsonConvert.SerializeObject(document, JsonSettings.Default)));
        insert.Transaction = transaction;
        await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAsync(string documentType, string id, CancellationToken cancellationToken)
    {
        var table = await EnsureTableAsync(documentType, cancellationToken).ConfigureAwait(false);
        await using var connection = await _connectionInfo.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Deleting an id that has no row changes nothing and raises no error.
        await _connectionInfo.ExecuteAsync(connection, $"DELETE FROM {table} WHERE Id = @id", cancellationToken, ("@id", id)).ConfigureAwait(false);
    }

    private async Task<string> EnsureTableAsync(string documentType, CancellationToken cancellationToken)
    {
        var table = "Document_" + documentType;

        // The check and the add take separate locks because the create statement is awaited in
        // between, and a lock cannot span an await. Two first calls for one type may therefore
        // both run the create, which skips a table that already exists.
        lock (_createdTables)
        {
            if (_createdTables.Contains(table))
            {
                return table;
            }
        }

        await using var connection = await _connectionInfo.OpenAsync(cancellationToken).ConfigureAwait(false);
        // Id uses KeyTextType because it is the primary key: for example NVARCHAR(450) on MsSql
        // and TEXT on the others.
        await _connectionInfo.ExecuteAsync(connection,
            _connectionInfo.CreateTableIfMissing(table, $"Id {_connectionInfo.KeyTextType} NOT NULL PRIMARY KEY, Content {_connectionInfo.TextType} NOT NULL"),
            cancellationToken).ConfigureAwait(false);

        lock (_createdTables)
        {
            _createdTables.Add(table);
        }

        return table;
    }
}
