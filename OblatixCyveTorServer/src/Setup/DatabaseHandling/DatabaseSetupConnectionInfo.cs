namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

/// <summary>
/// The databases to create or use, and the login the server connects with.
/// </summary>
public record DatabaseSetupConnectionInfo(string Provider, string ServerName, string Username, string Password, string CoreDbName, string ReportsDbName);
