namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// The connections of every plug-in, in the order the plug-ins were registered.
/// </summary>
public class ConnectionRegistry(IEnumerable<IConnectionProvider> providers)
{
    public async Task<IEnumerable<Connection>> GetConnectionsConfiguration(CancellationToken cancellationToken = default) =>
        await GatherAsync(p => p.GetConnectionsConfigurationAsync(cancellationToken)).ConfigureAwait(false);

    public async Task<IEnumerable<Connection>> GetMyConnections(CancellationToken cancellationToken = default) =>
        await GatherAsync(p => p.GetMyConnectionsAsync(cancellationToken)).ConfigureAwait(false);

    public async Task<IEnumerable<ConnectionType?>> GetConnectionTypes(CancellationToken cancellationToken = default) =>
        await GatherAsync(p => p.GetConnectionTypesAsync(cancellationToken)).ConfigureAwait(false);

    public async Task<IEnumerable<OnboardingConnection>> GetConnectionsForOnboarding(CancellationToken cancellationToken = default) =>
        await GatherAsync(p => p.GetConnectionsForOnboardingAsync(cancellationToken)).ConfigureAwait(false);

    private async Task<T[]> GatherAsync<T>(Func<IConnectionProvider, Task<T[]>> read)
    {
        var result = new List<T>();
        foreach (var provider in providers)
        {
            result.AddRange(await read(provider).ConfigureAwait(false));
        }

        return result.ToArray();
    }
}
