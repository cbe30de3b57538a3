using CyveTor.Server.Plugins.Harvest.DataAccess.Models;

namespace CyveTor.Server.Plugins.Harvest.Sync.LocalTime;

/// <summary>
/// A local time entry that the remote timesheet should hold.
/// </summary>
public record LocalTimeEntry(long HarvestUserId, long ProjectId, long TaskId, DateOnly Date, TimeSpan Duration,
    TimeOnly? StartTime, TimeOnly? EndTime, string? Notes)
{
    public static TimeEntry ToTimeEntry(LocalTimeEntry local) =>
        new(local.HarvestUserId, local.ProjectId, local.TaskId, local.Date, local.Duration.TotalHours,
            local.StartTime, local.EndTime, local.Notes);
}
