using System.Data.Common;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;

namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

/// <summary>
/// A database server of one provider, as the setup uses it.
/// </summary>
public interface ISetupDatabaseProvider
{
    /// <summary>
    /// Opens a connection to the server ("host" or "host:port"); without a user name, Windows
    /// authentication is used where the provider has it.
    /// </summary>
    Task<DbConnection> OpenConnectionAsync(string serverName, string? username, string? password, CancellationToken cancellationToken);

    string BuildConnectionString(string serverName, string databaseName, string username, string password);

    /// <summary>
    /// On an administrator connection: creates the login when missing and both databases, owned by
    /// (or open to) that login.
    /// </summary>
    Task CreateLoginAndDatabasesAsync(DbConnection adminConnection, DatabaseSetupConnectionInfo connectionInfo, CancellationToken cancellationToken);
}
