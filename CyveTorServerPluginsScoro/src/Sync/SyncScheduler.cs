using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Server.Plugins.Scoro.Sync;

/// <summary>
/// Syncs tagged time to Scoro now and then every ten minutes; scheduling again starts over, once the
/// running sync has ended (one sync at a time).
/// </summary>
public class SyncScheduler(ScoroTimeEntriesSync timeEntriesSync)
{
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(10);
    private readonly SemaphoreSlim _syncLock = new(1, 1);
    private CancellationTokenSource _scheduled = new();

    public void Schedule()
    {
        var scheduled = new CancellationTokenSource();
        Interlocked.Exchange(ref _scheduled, scheduled).Cancel();
        RunAsync(scheduled.Token).Forget();
    }

    public void Stop() => _scheduled.Cancel();

    private async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                await _syncLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    await timeEntriesSync.SyncAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception) when (!cancellationToken.IsCancellationRequested)
                {
                    ApplicationLog.WriteError(exception);
                }
                finally
                {
                    _syncLock.Release();
                }

                await Task.Delay(Interval, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
        }
    }
}

/// <summary>
/// Starts the sync with the server and stops it with the server.
/// </summary>
public class SyncSchedulerStartupService(SyncScheduler syncScheduler) : IStartupService
{
    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        syncScheduler.Schedule();
        return Task.FromResult(StartupServiceStartResult.Ok);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        syncScheduler.Stop();
        return Task.CompletedTask;
    }
}
