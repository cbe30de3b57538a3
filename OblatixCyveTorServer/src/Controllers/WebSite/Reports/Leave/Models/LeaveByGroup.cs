using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

/// <summary>
/// The workdays in a range that a user's (or a team's members') leave covers.
/// </summary>
public class LeaveByGroup
{
    public string? GroupId { get; init; }

    public string? Username { get; init; }

    public string? DisplayName { get; init; }

    public DateOnly[] LeaveWorkDays { get; init; } = [];

    public static LeaveByGroup CreateFromResult(LeaveWithUser[] leaves, string groupId, string username, string displayName, RangeService rangeService, DateOnly from, DateOnly to) => new()
    {
        GroupId = groupId,
        Username = username,
        DisplayName = displayName,
        LeaveWorkDays = rangeService.GetWorkDays(from, to).Where(d => leaves.Any(l => l.From <= d && d <= l.To)).ToArray()
    };
}

/// <summary>
/// A leave type with the users on such leave (on one day).
/// </summary>
public record LeaveTypeWithUsernames(LeaveTypeModel Type, string[] Usernames);
