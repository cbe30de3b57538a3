namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

/// <summary>
/// The services of the configured database, once the server has connected to it.
/// </summary>
public interface ISetupDatabaseServiceProvider : IServiceProvider
{
    bool IsInitialized { get; }
}
