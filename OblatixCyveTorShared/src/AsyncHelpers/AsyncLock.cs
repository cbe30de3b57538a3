namespace Oblatix.CyveTor.Shared.AsyncHelpers;

/// <summary>
/// A lock that can be awaited; disposing what LockAsync returns releases it.
/// </summary>
public class AsyncLock : IDisposable
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public async Task<IDisposable> LockAsync(CancellationToken cancellationToken = default)
    {
        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new Disposable(() => _semaphore.Release());
    }

    public void Dispose() => _semaphore.Dispose();
}
