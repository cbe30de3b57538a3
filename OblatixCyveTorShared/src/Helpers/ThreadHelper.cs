namespace Oblatix.CyveTor.Shared.Helpers;

public static class ThreadHelper
{
    /// <summary>
    /// Runs the action on the thread pool without the caller's execution context.
    /// </summary>
    public static void QueueUserWorkItem(Action action)
    {
        ThreadPool.UnsafeQueueUserWorkItem(_ => action(), null);
    }
}
