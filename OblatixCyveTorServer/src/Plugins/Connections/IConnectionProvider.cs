namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A plug-in's connections; each plug-in registers one with the container, and ConnectionRegistry
/// gathers them.
/// </summary>
public interface IConnectionProvider
{
    Task<Connection[]> GetConnectionsConfigurationAsync(CancellationToken cancellationToken);

    Task<Connection[]> GetMyConnectionsAsync(CancellationToken cancellationToken);

    Task<ConnectionType?[]> GetConnectionTypesAsync(CancellationToken cancellationToken);

    Task<OnboardingConnection[]> GetConnectionsForOnboardingAsync(CancellationToken cancellationToken);
}
