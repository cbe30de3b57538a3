using System.Collections.Concurrent;

namespace Oblatix.CyveTor.Shared.Timelines.Locking;

/// <summary>
/// One writer at a time for each timeline, within this server process.
/// </summary>
public class TimelineLockService(ITimelineService timelineService)
{
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();

    /// <summary>
    /// Throws TimeoutException when the timeline stays locked for the timeout.
    /// </summary>
    public async Task<IDisposable> LockTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        var semaphore = _locks.GetOrAdd(timelineKey, _ => new SemaphoreSlim(1, 1));

        if (!await semaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false))
        {
            throw new TimeoutException($"Timeline '{timelineKey}' is locked.");
        }

        return new Disposable(() => semaphore.Release());
    }

    /// <summary>
    /// Locks the timeline and reads it; throws NotFoundException when it does not exist.
    /// </summary>
    public async Task<SingleTimelineLock> LockAndGetTimelineForUpdateAsync(string timelineKey, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        var timelineLock = await LockTimelineForUpdateAsync(timelineKey, timeout, cancellationToken).ConfigureAwait(false);
        var timeline = await timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);

        if (timeline == null)
        {
            timelineLock.Dispose();
            throw new NotFoundException("Timeline does not exist.");
        }

        return new SingleTimelineLock(timeline, timelineLock);
    }

    public bool IsTimelineLocked(string timelineKey) => _locks.TryGetValue(timelineKey, out var semaphore) && semaphore.CurrentCount == 0;
}

public sealed class SingleTimelineLock(Timeline timeline, IDisposable timelineLock) : IDisposable
{
    public Timeline Timeline { get; } = timeline;

    public void Dispose() => timelineLock.Dispose();
}
