/*
 * Carries out the setup steps for PostgreSQL through Npgsql. Server names of the form "host" or
 * "host:port" are split and handed to PostgreSetupHelper, which builds the connection strings; the
 * administrator connection goes to the postgres database. Setup creates or updates the login role,
 * then creates the core and reports databases owned by that role.
 */
using System.Data.Common;
using Npgsql;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

public class PostgreSqlSetupDatabaseProvider : ISetupDatabaseProvider
{
    public async Task<DbConnection> OpenConnectionAsync(string serverName, string? username, string? password, CancellationToken cancellationToken)
    {
        // Null credentials become empty strings because the shared builder takes strings; this
        // provider has no separate integrated-authentication branch.
        var connection = new NpgsqlConnection(BuildConnectionString(serverName, "postgres", username ?? "", password ?? ""));
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return connection;
    }

    public string BuildConnectionString(string serverName, string databaseName, string username, string password)
    {
        var (host, port) = SplitServerName(serverName);
        return PostgreSetupHelper.BuildConnectionString(host, port, databaseName, username, password);
    }

    public async Task CreateLoginAndDatabasesAsync(DbConnection adminConnection, DatabaseSetupConnectionInfo connectionInfo, CancellationToken cancellationToken)
    {
        var connection = (NpgsqlConnection) adminConnection;
        var role = Quote(connectionInfo.Username);

        // Looks the role up with a parameter first; when no row matches, ExecuteScalarAsync
        // returns null.
        await using (var exists = new NpgsqlCommand("SELECT 1 FROM pg_roles WHERE rolname = @name", connection))
        {
            exists.Parameters.AddWithValue("name", connectionInfo.Username);
            // A role name and password cannot be parameters of CREATE ROLE; the name is quoted and
            // the password a quoted literal.
            var sql = await exists.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) == null
                ? $"CREATE ROLE {role} LOGIN PASSWORD {QuoteLiteral(connectionInfo.Password)}"
                : $"ALTER ROLE {role} LOGIN PASSWORD {QuoteLiteral(connectionInfo.Password)}";
            // An existing role is altered rather than left alone, so running setup again applies
            // the given password and the LOGIN attribute once more.
            await using var create = new NpgsqlCommand(sql, connection);
            await create.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        foreach (var database in new[] { connectionInfo.CoreDbName, connectionInfo.ReportsDbName })
        {
            // OWNER makes the role the owner of each new database, in the order core, then
            // reports.
            await using var create = new NpgsqlCommand($"CREATE DATABASE {Quote(database)} OWNER {role}", connection);
            await create.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    private static (string Host, int Port) SplitServerName(string serverName)
    {
        var parts = serverName.Split(':');
        // Without a colon the port is 5432, PostgreSQL's default; "db:6543" gives ("db", 6543). A
        // port that is not a number makes int.Parse throw FormatException.
        return (parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 5432);
    }

    /// <summary>
    /// Doubles each double quote, so a"b becomes "a""b".
    /// </summary>
    private static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

    private static string QuoteLiteral(string value) => "'" + value.Replace("'", "''") + "'";
}
