using Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

/// <summary>
/// The time of a user or team for each of the groups asked for, in their order.
/// </summary>
public record GroupTotals(int Id, string Name, TimeSpanSeconds[] TotalTimes);

public static class UserHourGroupTimeExtensions
{
    /// <summary>
    /// The time of each category, those without time left out.
    /// </summary>
    public static IEnumerable<(int, TimeSpanSeconds)> TotalTimeByCategoryId(this IEnumerable<UserHourGroupTime<int>> times) =>
        times.GroupBy(t => t.GroupId).Select(g => (g.Key, g.Sum(t => t.TotalTime)));

    /// <summary>
    /// The time of each of the users (by name) for each group of groupIds; users not among
    /// userById are left out.
    /// </summary>
    public static IEnumerable<GroupTotals> GetUserTotals<T>(this IEnumerable<UserHourGroupTime<T>> times, IReadOnlyDictionary<int, ActiveUser> userById, T[] groupIds)
        where T : struct =>
        times.Where(t => userById.ContainsKey(t.UserId)).GroupBy(t => t.UserId)
            .Select(u => new GroupTotals(u.Key, userById[u.Key].Name, groupIds.Select(id => u.Where(t => t.GroupId.Equals(id)).Sum(t => t.TotalTime)).ToArray()))
            .OrderBy(u => u.Name, StringComparer.CurrentCultureIgnoreCase);

    /// <summary>
    /// The time of each team (by name) with members among the users: its members' times added up.
    /// </summary>
    public static IEnumerable<GroupTotals> GetTeamTotals(this IEnumerable<GroupTotals> users, IReadOnlyDictionary<int, Team> teamById)
    {
        var userTotals = users.ToArray();
        return teamById.Values
            .Select(team => (team, members: userTotals.Where(u => team.Members.Any(m => m.UserId == u.Id)).ToArray()))
            .Where(t => t.members.Length > 0)
            .Select(t => new GroupTotals(t.team.TeamId, t.team.Name,
                t.members[0].TotalTimes.Select((_, i) => t.members.Sum(m => m.TotalTimes[i])).ToArray()))
            .OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// The time of each group of groupIds in each period of from..to.
    /// </summary>
    public static IEnumerable<(DateOnly From, DateOnly To, TimeSpanSeconds[] TotalTimes)> GetPeriodTotals<T>(this IEnumerable<UserHourGroupTime<T>> times, T[] groupIds,
        DateOnly from, DateOnly to, GroupByTime groupByTime, DayOfWeek firstDayOfWeek, IReadOnlySet<DayOfWeek>? daysOfWeek)
        where T : struct
    {
        var timesArray = times.ToArray();
        return groupByTime.GetPeriods(from, to, firstDayOfWeek, daysOfWeek).Select(p =>
        {
            var inPeriod = timesArray.Where(t => p.From <= t.Date && t.Date <= p.To).ToArray();
            return (p.From, p.To, groupIds.Select(id => inPeriod.Where(t => t.GroupId.Equals(id)).Sum(t => t.TotalTime)).ToArray());
        });
    }
}
