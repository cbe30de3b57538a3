namespace CyveTor.Server.Plugins.Harvest.DataAccess.Models;

/// <summary>
/// A time entry of the remote timesheet.
/// </summary>
public record TimeEntry(long UserId, long ProjectId, long TaskId, DateOnly SpentDate, double Hours,
    TimeOnly? StartTime, TimeOnly? EndTime, string? Notes);
