/*
 * Adds two helpers to wait handles: a Set that ignores an already-disposed event, and an awaitable
 * wait that ends on a signal, a timeout or cancellation.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class WaitHandleExtensions
{
    /// <summary>
    /// Signals the event unless it is already disposed.
    /// </summary>
    public static void SafeSet(this EventWaitHandle waitHandle)
    {
        try
        {
            waitHandle.Set();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Whether the handle was signalled within the timeout.
    /// </summary>
    public static Task<bool> WaitOneAsync(this WaitHandle waitHandle, TimeSpan timeout, CancellationToken cancellationToken)
    {
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered to run once; the callback's timedOut flag is inverted into the result, so a
        // timeout yields false rather than an exception.
        var registration = ThreadPool.RegisterWaitForSingleObject(waitHandle, (_, timedOut) => completion.TrySetResult(!timedOut), null, timeout, true);
        // Cancellation ends the task as canceled.
        var cancellation = cancellationToken.Register(() => completion.TrySetCanceled(cancellationToken));
        return completion.Task.ContinueWith(t =>
        {
            // Runs however the task ends, so the pool wait and the token callback are both
            // released.
            registration.Unregister(null);
            cancellation.Dispose();
            return t;
        }, TaskScheduler.Default).Unwrap();
    }
}
