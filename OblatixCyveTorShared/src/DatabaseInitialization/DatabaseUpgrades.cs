namespace Oblatix.CyveTor.Shared.DatabaseInitialization;

/// <summary>
/// The schema versions each database had and has after this start. A FromVersion of null means the
/// database was created by this start.
/// </summary>
public class DatabaseUpgrades
{
    private readonly Dictionary<(string, string), DatabaseUpgrade> _upgrades = new();

    public DatabaseUpgrade Get(string connectionInfoKey, string dbKind)
    {
        lock (_upgrades)
        {
            return _upgrades[(connectionInfoKey, dbKind)];
        }
    }

    /// <summary>
    /// Reads the stored version of the schema and stores the new one when it is older.
    /// </summary>
    public async Task UpgradeAsync(DatabaseConnectionInfo database, string dbKind, int version, CancellationToken cancellationToken)
    {
        await using var connection = await database.OpenAsync(cancellationToken).ConfigureAwait(false);
        await database.ExecuteAsync(connection,
            database.CreateTableIfMissing("DatabaseVersions", $"Kind {database.KeyTextType} NOT NULL PRIMARY KEY, Version INTEGER NOT NULL"),
            cancellationToken).ConfigureAwait(false);

        await using var read = database.CreateCommand(connection, "SELECT Version FROM DatabaseVersions WHERE Kind = @kind", ("@kind", dbKind));
        var stored = await read.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        int? fromVersion = stored == null || stored is DBNull ? null : Convert.ToInt32(stored);

        if (fromVersion == null || fromVersion < version)
        {
            await database.ExecuteAsync(connection, "DELETE FROM DatabaseVersions WHERE Kind = @kind", cancellationToken, ("@kind", dbKind)).ConfigureAwait(false);
            await database.ExecuteAsync(connection, "INSERT INTO DatabaseVersions (Kind, Version) VALUES (@kind, @version)", cancellationToken,
                ("@kind", dbKind), ("@version", version)).ConfigureAwait(false);
        }

        lock (_upgrades)
        {
            _upgrades[(database.Key, dbKind)] = new DatabaseUpgrade(fromVersion, Math.Max(version, fromVersion ?? 0));
        }
    }
}

public record DatabaseUpgrade(int? FromVersion, int ToVersion);
