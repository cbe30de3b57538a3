/*
 * Starts an hourly version check on a background task and reports success at once. Stopping
 * cancels this service's own token, which ends both the wait and the loop.
 */
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.LatestVersionChecks;

/// <summary>
/// Checks for the latest version at start and then every hour until the server stops.
/// </summary>
public class LatestVersionCheckStartupService(LatestVersionChecker latestVersionChecker) : IStartupService
{
    private readonly CancellationTokenSource _stopping = new();

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _ = Task.Run(async () =>
        {
            while (!_stopping.IsCancellationRequested)
            {
                await latestVersionChecker.CheckAsync(_stopping.Token).ConfigureAwait(false);
                // ContinueWith swallows the cancelled delay, so stopping ends the wait without an
                // exception and the while test then exits the loop.
                await Task.Delay(TimeSpan.FromHours(1), _stopping.Token).ContinueWith(_ => { }).ConfigureAwait(false);
            }
        });

        return Task.FromResult(StartupServiceStartResult.Ok);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _stopping.Cancel();
        return Task.CompletedTask;
    }
}
