/*
 * Carries out the setup steps for SQL Server through Microsoft.Data.SqlClient. It opens an
 * administrator connection to master and builds the server's connection strings. It creates the
 * login, both databases and their users by running generated T-SQL on that connection, with names
 * spliced in as bracket-quoted identifiers and passwords as N'' literals.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;

namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

public class MsSqlSetupDatabaseProvider : ISetupDatabaseProvider
{
    public async Task<DbConnection> OpenConnectionAsync(string serverName, string? username, string? password, CancellationToken cancellationToken)
    {
        // Connects to master because the target databases may not exist yet;
        // TrustServerCertificate accepts the server's certificate without validating its chain.
        var builder = new SqlConnectionStringBuilder { DataSource = serverName, InitialCatalog = "master", TrustServerCertificate = true };
        if (string.IsNullOrEmpty(username))
        {
            // With no user name, the connection authenticates as the Windows account the server
            // process runs under.
            builder.IntegratedSecurity = true;
        }
        else
        {
            builder.UserID = username;
            builder.Password = password;
        }

        var connection = new SqlConnection(builder.ConnectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return connection;
    }

    public string BuildConnectionString(string serverName, string databaseName, string username, string password)
    {
        return new SqlConnectionStringBuilder
        {
            DataSource = serverName, InitialCatalog = databaseName, UserID = username, Password = password, TrustServerCertificate = true
        }.ConnectionString;
    }

    public async Task CreateLoginAndDatabasesAsync(DbConnection adminConnection, DatabaseSetupConnectionInfo connectionInfo, CancellationToken cancellationToken)
    {
        var connection = (SqlConnection) adminConnection;
        var login = Quote(connectionInfo.Username);

        // Creates the login only when SUSER_ID finds none, so an existing login keeps its current
        // password.
        await ExecuteAsync($"IF SUSER_ID({QuoteLiteral(connectionInfo.Username)}) IS NULL CREATE LOGIN {login} WITH PASSWORD = {QuoteLiteral(connectionInfo.Password)}");

        foreach (var database in new[] { connectionInfo.CoreDbName, connectionInfo.ReportsDbName })
        {
            // Runs for core first, then reports; each database gets a user mapped to the login,
            // and that user is added to db_owner. USE switches this connection's current database,
            // so the second CREATE DATABASE runs from the core database.
            await ExecuteAsync($"CREATE DATABASE {Quote(database)}");
            await ExecuteAsync($"USE {Quote(database)}; CREATE USER {login} FOR LOGIN {login}; ALTER ROLE db_owner ADD MEMBER {login}");
        }

        async Task ExecuteAsync(string sql)
        {
            await using var command = new SqlCommand(sql, connection);
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Doubles each closing bracket, so a]b becomes [a]]b].
    /// </summary>
    private static string Quote(string identifier) => "[" + identifier.Replace("]", "]]") + "]";

    /// <summary>
    /// Doubles each single quote, so it's becomes N'it''s'.
    /// </summary>
    private static string QuoteLiteral(string value) => "N'" + value.Replace("'", "''") + "'";
}
