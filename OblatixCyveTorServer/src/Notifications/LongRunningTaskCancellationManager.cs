using System.Collections.Concurrent;
using System.Security;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// The running long tasks by key (one at a time per key), each with its owner and cancellation.
/// </summary>
public class LongRunningTaskCancellationManager(IUserAccessor userAccessor)
{
    private readonly ConcurrentDictionary<string, RunningTask> _tasks = new();

    /// <summary>
    /// Starts the work on the thread pool; throws TaskAlreadyRunningException while a task with
    /// the key runs.
    /// </summary>
    public void Start(string singleInstanceKey, int userId, Func<CancellationToken, Task> work)
    {
        var runningTask = new RunningTask(userId, new CancellationTokenSource());

        if (!_tasks.TryAdd(singleInstanceKey, runningTask))
        {
            throw new TaskAlreadyRunningException($"Task {singleInstanceKey} is already running.");
        }

        runningTask.Task = Task.Run(async () =>
        {
            try
            {
                await work(runningTask.Cancellation.Token).ConfigureAwait(false);
            }
            finally
            {
                _tasks.TryRemove(new KeyValuePair<string, RunningTask>(singleInstanceKey, runningTask));
            }
        });
    }

    public bool IsRunning(string? singleInstanceKey) => singleInstanceKey != null && _tasks.ContainsKey(singleInstanceKey);

    /// <summary>
    /// Cancels the current user's task with the key, and waits until it has stopped. Another
    /// user's task is refused; an unknown key is ignored.
    /// </summary>
    public async Task CancelTaskAsync(string singleInstanceKey)
    {
        if (!_tasks.TryGetValue(singleInstanceKey, out var runningTask))
        {
            return;
        }

        if (runningTask.UserId != userAccessor.User.UserId)
        {
            throw new SecurityException($"Task {singleInstanceKey} belongs to another user.");
        }

        await CancelAsync(runningTask).ConfigureAwait(false);
    }

    public Task CancelAllAsync() => Task.WhenAll(_tasks.Values.Select(CancelAsync));

    private static async Task CancelAsync(RunningTask runningTask)
    {
        await runningTask.Cancellation.CancelAsync().ConfigureAwait(false);
        await (runningTask.Task ?? Task.CompletedTask).ContinueWith(_ => { }).ConfigureAwait(false);
    }

    private class RunningTask(int userId, CancellationTokenSource cancellation)
    {
        public int UserId { get; } = userId;

        public CancellationTokenSource Cancellation { get; } = cancellation;

        public Task? Task { get; set; }
    }
}
