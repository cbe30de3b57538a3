using CyveTor.Server.Plugins.Scoro.DataAccess.Models;

namespace CyveTor.Server.Plugins.Scoro.DataAccess;

/// <summary>
/// What the plug-in reads from Scoro, every page of it.
/// </summary>
public class DataProvider(DataAccessApi dataAccessApi)
{
    public async Task<UserToken?> AuthenticateAsync(string username, string password, CancellationToken cancellationToken) =>
        await dataAccessApi.AuthenticateAsync(username, password, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// The open tasks and, with completedAfter, the tasks completed since that day.
    /// </summary>
    public async Task<ScoroTaskDto[]> GetTasksAsync(DateOnly? completedAfter, CancellationToken cancellationToken)
    {
        var tasks = await ReadAllPagesAsync(page => dataAccessApi.GetNotCompletedTaskAsync(page, cancellationToken)).ConfigureAwait(false);
        if (completedAfter != null)
        {
            tasks = tasks.Concat((await ReadAllPagesAsync(page => dataAccessApi.GetTaskAsync(completedAfter, page, cancellationToken)).ConfigureAwait(false))
                .Where(t => t.IsCompleted)).ToArray();
        }

        return tasks.DistinctBy(t => t.TaskId).ToArray();
    }

    /// <summary>
    /// Pages of 100 are read until one comes back short or empty.
    /// </summary>
    private static async Task<T[]> ReadAllPagesAsync<T>(Func<int, Task<T[]>> readPage)
    {
        var items = new List<T>();
        for (var page = 1; ; page++)
        {
            var pageItems = await readPage(page).ConfigureAwait(false) ?? [];
            items.AddRange(pageItems);
            if (pageItems.Length < 100)
            {
                return items.ToArray();
            }
        }
    }
}
