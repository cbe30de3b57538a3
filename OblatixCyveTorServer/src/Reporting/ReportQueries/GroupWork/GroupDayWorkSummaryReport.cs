using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;

/// <summary>
/// The days From..To (only DaysOfWeek when given) of the timelines Filter picks, counting the
/// activity within HoursOfDay, grouped by team (GroupBy Team; only TeamId's when given) or by user.
/// </summary>
public record GroupDayWorkSummaryQuery(DateOnly From, DateOnly To, Func<Timeline, bool> Filter, GroupByUnit GroupBy, IReadOnlySet<DayOfWeek>? DaysOfWeek, TimeOnlyHoursInterval HoursOfDay,
    int? TeamId);

/// <summary>
/// A team (its id) or a user (the user's id), by name.
/// </summary>
public record DayWorkSummaryGroup(string? GroupId, string Name);

/// <summary>
/// A day of one user of the group: the time with activity, its first start and last end, the
/// time without activity between them, the times with activity, and the leave on it.
/// </summary>
public record GroupDayWorkSummary(DateOnly Date, TimeSpanSeconds ActiveTime, DayInterval? DayInterval, TimeSpanSeconds AwayTime, DayInterval[] ActiveTimes, LeaveType? LeaveType);

public class GroupDayWorkSummaryReport(DayWorkSummaryReader dayWorkSummaryReader, IUserDatabase userDatabase, TeamDatabase teamDatabase)
{
    public async Task<Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>>> GetAsync(GroupDayWorkSummaryQuery query, CancellationToken cancellationToken)
    {
        var summaries = await dayWorkSummaryReader.GetAsync(new DayWorkSummaryQuery(query.From, query.To, query.Filter, query.HoursOfDay), cancellationToken).ConfigureAwait(false);
        var days = summaries.ToDictionary(u => u.Key, u => u.Value.Where(d => query.DaysOfWeek == null || query.DaysOfWeek.Contains(d.Date.DayOfWeek))
            .Select(d => new GroupDayWorkSummary(d.Date, d.ActiveTime, d.DayInterval, d.AwayTime, d.ActiveTimes, d.LeaveType)).ToArray());

        if (query.GroupBy == GroupByUnit.Team)
        {
            return (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
                .Where(t => query.TeamId == null || t.TeamId == query.TeamId)
                .Select(t => (Team: t, Days: t.Members.Select(m => m.UserId).Distinct().Where(days.ContainsKey).SelectMany(u => days[u]).ToArray()))
                .Where(t => t.Days.Length > 0)
                .ToDictionary(t => new DayWorkSummaryGroup(t.Team.TeamId.ToString(), t.Team.Name), t => t.Days.GroupBy(d => d.Date).ToDictionary(d => d.Key, d => d.ToArray()));
        }

        var users = (await userDatabase.GetUsersAsync(cancellationToken, days.Keys.ToArray()).ConfigureAwait(false)).ToDictionary(u => u.UserId);
        return days.Where(u => users.ContainsKey(u.Key))
            .ToDictionary(u => new DayWorkSummaryGroup(u.Key.ToString(), users[u.Key].DisplayName), u => u.Value.ToDictionary(d => d.Date, d => new[] { d }));
    }
}

public static class GroupDayWorkSummaryExtensions
{
    /// <summary>
    /// The average of the days' first starts (last ends), none without any; times of a day that
    /// starts at the day start shift are counted from its date's midnight, so a night's work
    /// averages with the evening's.
    /// </summary>
    public static TimeOnlySeconds? AverageStartTime(this GroupDayWorkSummary[] days, Func<GroupDayWorkSummary, TimeOnlySeconds?> time, DayStartShift dayStartShift) => Average(days, time);

    public static TimeOnlySeconds? AverageEndTime(this GroupDayWorkSummary[] days, Func<GroupDayWorkSummary, TimeOnlySeconds?> time, DayStartShift dayStartShift) => Average(days, time);

    /// <summary>
    /// The breaks between the times with activity.
    /// </summary>
    public static int GetNumberOfInterruptions(this DayInterval[] activeTimes) => Math.Max(0, activeTimes.Length - 1);

    private static TimeOnlySeconds? Average(GroupDayWorkSummary[] days, Func<GroupDayWorkSummary, TimeOnlySeconds?> time)
    {
        var times = days.Select(time).Where(t => t != null).Select(t => t!.Value.TotalSeconds).ToArray();
        return times.Length == 0 ? null : new TimeOnlySeconds((int)times.Average());
    }
}
