/*
 * Builds per-group attendance rows for a report from daily work summaries, a list of workdays and
 * leave records. CreateFromResult first turns leave into LeaveByGroup entries through
 * CreateDataForAttendanceDetails. It then gives each summary group its matching entry via
 * GetLeavesByGroup and counts active, absent, leave and active non-workdays. Under Month or Year
 * grouping it also appends zero-activity rows for leave entries that have no summary group. Groups
 * and leave entries are matched on the part of the group id before the first ';'.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

public class AttendanceItem
{
    /// <summary>
    /// May be null or hold several ';'-separated parts; only the part before the first ';' is
    /// compared with leave entry ids.
    /// </summary>
    public string? GroupId { get; set; }

    public required string GroupName { get; set; }

    public int ActiveWorkdayCount { get; set; }

    public int AbsentWorkdayCount { get; set; }

    public int ActiveWorkFreeDayCount { get; set; }

    public int LeaveWorkdaysCount { get; set; }

    /// <summary>
    /// Set to the number of supplied workdays on every row, whatever the group.
    /// </summary>
    public int TotalWorkdayCount { get; set; }

    /// <summary>
    /// Rows are produced lazily and materialized only by the final ToArray, after any leave-only
    /// rows have been appended.
    /// </summary>
    public static AttendanceItem[] CreateFromResult(
        DateOnly fromDate,
        DateOnly toDate,
        int? teamId,
        DateOnly today,
        string[] userIds,
        int currentUserId,
        GroupByUnit groupByUnit,
        RangeService rangeService,
        Team[] teams,
        IGrouping<LeaveUserModel, LeaveWithUser>[] leavesGroupedByUser,
        DateOnly[] workDays,
        Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries)
    {
        bool isSingleUser = userIds.Length == 1;
        // Left empty for Day grouping with several users, so every group then gets no leave entry,
        // nothing is subtracted as leave and LeaveWorkdaysCount is 0.
        LeaveByGroup[] leavesByUsers = Array.Empty<LeaveByGroup>();

        // The condition reduces to any grouping other than Day, or a single user.
        if (groupByUnit is not GroupByUnit.Day && !isSingleUser || isSingleUser)
        {
            leavesByUsers = CreateDataForAttendanceDetails(
                fromDate,
                toDate,
                groupByUnit,
                isSingleUser,
                rangeService,
                teams,
                leavesGroupedByUser);
        }

        IEnumerable<AttendanceItem> result = groupedDayWorkSummaries.Select(x =>
        {
            LeaveByGroup? leavesByGroup = GetLeavesByGroup(leavesByUsers, isSingleUser, groupByUnit, x.Key.GroupId);

            IEnumerable<KeyValuePair<DateOnly, GroupDayWorkSummary[]>> filteredByWorkdays =
                x.Value.Where(v => workDays.Contains(v.Key));

            // These are workdays with zero active time strictly before today, so
            // the current and future days are never counted as absent.
            DateOnly[] absentDays = filteredByWorkdays.SelectMany(wd => wd.Value.Where(v =>
                v.ActiveTime == TimeSpanSeconds.Zero && v.Date < today)
            ).Select(d => d.Date).ToArray();
            // Except yields distinct dates, so a workday with several active summaries counts
            // once, and leave days are removed. Example: active Mon and Tue, leave on Tue, gives
            // ActiveWorkdayCount 1. AbsentWorkdayCount keeps duplicates and leave days under Month
            // grouping. Otherwise it is deduplicated and leave days are removed: zero time on Wed
            // and Thu with Thu on leave gives 1, or 2 under Month. ActiveWorkFreeDayCount counts
            // summaries, not distinct dates.
            return new AttendanceItem
            {
                GroupId = x.Key.GroupId,
                GroupName = x.Key.Name,
                ActiveWorkdayCount = x.Value
                    .Where(v => workDays.Contains(v.Key))
                    .SelectMany(v =>
                        v.Value.Where(d => d.ActiveTime > TimeSpanSeconds.Zero ))
                    .Select(w => w.Date)
                    .Except(leavesByGroup?.LeaveWorkDays ?? [])
                    .ToArray().Length,

                AbsentWorkdayCount = groupByUnit == GroupByUnit.Month
                    ? absentDays.Length
                    : absentDays.Except(leavesByGroup?.LeaveWorkDays ?? []).ToArray().Length,

                ActiveWorkFreeDayCount = x.Value
                    .Where(v => workDays.Contains(v.Key) == false)
                    .SelectMany(wfd => wfd.Value.Where(v => v.ActiveTime > TimeSpanSeconds.Zero))
                    .Count(),

                LeaveWorkdaysCount = groupByUnit is GroupByUnit.Day && isSingleUser is false
                    ? 0
                    : (leavesByGroup?.LeaveWorkDays.Length ?? 0),

                TotalWorkdayCount = workDays.Length
            };
        });
        // Leave holders with no work summary would otherwise be missing from Month and Year
        // reports.
        if (groupByUnit is GroupByUnit.Month or GroupByUnit.Year)
        {
            // Reduces each summary group id to its part before the first ';'; a null id stays
            // null.
            string[] userIdsFromActiveDaysResult = groupedDayWorkSummaries.Select(x =>
                    (x.Key.GroupId != null && x.Key.GroupId.Contains(';')
                        ? x.Key.GroupId.Split(';').First()
                        : x.Key.GroupId)!)
                .ToArray();

            // In this branch the grouping is Month or Year, so LeaveWorkdaysCount is always the
            // entry's leave workday count.
            IEnumerable<AttendanceItem> leaveUsers = leavesByUsers.Where(x => userIdsFromActiveDaysResult.Contains(x.GroupId) is false)
                .Select(a => new AttendanceItem
                {
                    GroupId = a.GroupId,
                    GroupName = a.DisplayName,
                    ActiveWorkdayCount = 0,
                    AbsentWorkdayCount = 0,
                    ActiveWorkFreeDayCount = 0,
                    LeaveWorkdaysCount = groupByUnit is GroupByUnit.Day && isSingleUser is false ? -1 : a.LeaveWorkDays.Length,
                    TotalWorkdayCount = workDays.Length
                });

            result = result.Concat(leaveUsers);
        }

        return result.ToArray();
    }

    /// <summary>
    /// Returns one leave entry per user, or one per team for a single user under Month grouping.
    /// </summary>
    private static LeaveByGroup[] CreateDataForAttendanceDetails(
        DateOnly from,
        DateOnly to,
        GroupByUnit groupByUnit,
        bool isSingleUser,
        RangeService rangeService,
        Team[] teams,
        IGrouping<LeaveUserModel, LeaveWithUser>[] leavesGroupedByUser)
    {
        // One entry per user, keyed by the user id as a string; users whose leave covers no
        // workday in the range are dropped.
        LeaveByGroup[] usersLeaves = leavesGroupedByUser.Select(x =>
                LeaveByGroup.CreateFromResult(
                    x.ToArray(),
                    x.Key.UserId.ToString(),
                    x.Key.Username,
                    x.Key.DisplayName,
                    rangeService,
                    from,
                    to))
            .Where(x => x.LeaveWorkDays.Length != 0)
            .ToArray();

        // Rows of several users are users under Month grouping too, so each gets its own leave.
        if (groupByUnit is not GroupByUnit.Month || !isSingleUser)
        {
            return usersLeaves;
        }

        // A single user under Month grouping with no teams gets no leave at all.
        if (!teams.Any())
        {
            return Array.Empty<LeaveByGroup>();
        }

        List<LeaveByGroup> usersLeavesInTeams = new List<LeaveByGroup>();

        foreach (Team team in teams)
        {
            // A user in several teams adds their leave to each of those teams. Team entries are
            // kept even when they hold no leave workdays.
            LeaveWithUser[] leavesInTeam = leavesGroupedByUser
                .Where(x => { return team.Members.Any(m => m.UserId == x.Key.UserId); }).SelectMany(x => x).ToArray();

            usersLeavesInTeams.Add(
                LeaveByGroup.CreateFromResult(
                    leavesInTeam,
                    team.TeamId.ToString(),
                    team.Name,
                    team.Name,
                    rangeService,
                    from,
                    to));
        }

        return usersLeavesInTeams.ToArray();
    }


    private static LeaveByGroup? GetLeavesByGroup(LeaveByGroup[] leavesByGroups, bool isSingleUser,
        GroupByUnit groupByUnit, string? groupId)
    {
        if (groupByUnit is GroupByUnit.Month && isSingleUser)
        {
            // Every row then uses the first team's entry, whatever its own group id.
            return leavesByGroups.FirstOrDefault();
        }

        // In other groupings, several users under Month grouping included, the entry is matched by
        // id. SingleOrDefault throws if two entries share the same first id part.
        return groupId is null
            ? null
            : leavesByGroups.SingleOrDefault(l => l.GroupId ==
                                                 (groupId.Contains(';') ? groupId.Split(";").First() : groupId));
    }
}
