namespace Oblatix.CyveTor.Shared.AsyncHelpers;

/// <summary>
/// One awaitable lock per key; disposing what LockAsync returns releases it. With
/// removeUnusedLocks, a key's lock is dropped once nobody holds or waits for it.
/// </summary>
public class AsyncLockWithKey(bool removeUnusedLocks)
{
    private readonly Dictionary<string, (SemaphoreSlim Semaphore, int Users)> _locks = new();

    public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken = default)
    {
        SemaphoreSlim semaphore;
        lock (_locks)
        {
            var entry = _locks.GetValueOrDefault(key, (new SemaphoreSlim(1, 1), 0));
            _locks[key] = (entry.Item1, entry.Item2 + 1);
            semaphore = entry.Item1;
        }

        try
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            Leave(key);
            throw;
        }

        return new Disposable(() =>
        {
            semaphore.Release();
            Leave(key);
        });
    }

    private void Leave(string key)
    {
        lock (_locks)
        {
            var entry = _locks[key];
            if (entry.Users == 1 && removeUnusedLocks)
            {
                _locks.Remove(key);
            }
            else
            {
                _locks[key] = (entry.Semaphore, entry.Users - 1);
            }
        }
    }
}
