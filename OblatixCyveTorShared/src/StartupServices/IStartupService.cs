namespace Oblatix.CyveTor.Shared.StartupServices;

/// <summary>
/// Work that runs once when the server starts, before it answers requests, and stops with it.
/// </summary>
public interface IStartupService
{
    Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}
