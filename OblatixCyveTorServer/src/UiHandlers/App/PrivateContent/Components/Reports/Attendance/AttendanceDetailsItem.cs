/*
 * Builds per-day attendance report rows for a date range by combining each user group's daily work
 * summaries with the leaves that fall on each day. CreateFromResult walks every day from
 * RangeService, groups that day's leave entries by type name through GetLeaveTypesWithUsers, and
 * calls CreateAttendanceUser for each group not listed on leave that day. The attendance filter
 * and the single-user flag decide which user statuses and leave lists appear in the output.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

public class AttendanceDetailsItem
{
    public DateOnly Date { get; set; }

    public required DayWorkTypeInfoModel DayType { get; set; }
    
    public AttendanceUser[]? Users { get; set; }
    
    public LeaveTypeWithUsernames[]? LeaveTypesWithUsers { get; set; }

    public static AttendanceDetailsItem[] CreateFromResult(
        DateOnly fromDate, DateOnly toDate, DateOnly today,
        int minActiveTimeInSeconds,
        RangeService rangeService, 
        LeaveWithUser[]? leaves, int attendanceFilter, bool isSingleUser,
        IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays, 
        IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays,
        Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries,
        DayStartShift dayStartShift)
    {
        // Each leave is expanded into one entry per covered date within the range, passing the
        // work-free and additional work days; a null leave list leaves leavesByDate and dateItems null.
        var leavesByDate = leaves?.SelectMany(x => LeavesByDate.CreateFromResult(x, rangeService, fromDate, toDate, workFreeDays, additionalWorkDays)).ToArray();
        var dateItems = leavesByDate?.GroupBy(x => x.Date).ToArray();
        
        return rangeService.GetAllDays(fromDate, toDate).Select(d =>
        {
            // GroupBy gives unique date keys, so SingleOrDefault matches at most one group and
            // returns null on a day with no leave.
            var dayItems = dateItems?.SingleOrDefault(x => x.Key == d)?.ToArray();
            var leaveTypeWithUsers = GetLeaveTypesWithUsers(dayItems?.GroupBy(x => x.Type.Name).ToArray());
            var item = new AttendanceDetailsItem
            {
                Date = d,
                DayType = DayWorkTypeInfoModel.Create(d, workFreeDays, additionalWorkDays, d.IsWeekend()),
                Users = leaveTypeWithUsers?.Length == 0
                    ? null
                    : groupedDayWorkSummaries.Select(x =>
                    {
                        // A group is skipped only when its Name appears among that day's leave
                        // usernames; skipped groups stay in the array as null entries, as do those
                        // CreateAttendanceUser filters out.
                        if (leaveTypeWithUsers == null || !leaveTypeWithUsers.SelectMany(l => l.Usernames).Contains(x.Key.Name))
                        {
                            return CreateAttendanceUser(minActiveTimeInSeconds, x, d, today, attendanceFilter, isSingleUser, dayStartShift);
                        }

                        return null;
                    }).ToArray(),
                LeaveTypesWithUsers = (attendanceFilter == 2 || isSingleUser) ? leaveTypeWithUsers : null
            };
            return item;
        }).ToArray();
    }
    
    private static AttendanceUser? CreateAttendanceUser(int minActiveTimeInSeconds, KeyValuePair<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupDayWorkSummary, DateOnly date, DateOnly today, int attendanceFilter, bool isSingleUser, DayStartShift dayStartShift)
    {
        // A date missing from the dictionary yields a default pair whose Value is null, which the
        // next check treats as empty.
        var daySummary = groupDayWorkSummary.Value.SingleOrDefault(ad => ad.Key == date);
        if (daySummary.Value.IsNullOrEmpty())
        {
            // Outside single-user mode, days with no summaries are reported only when the filter
            // is 1.
            if (attendanceFilter != 1 && isSingleUser == false)
            {
                return null;
            }
            return new AttendanceUser(groupDayWorkSummary.Key.Name, AttendanceStatus.NoData, false, false);
        }
        // Summaries that exist but all have zero active time count as absent, unless the date is
        // after today, where NoData is reported instead.
        if (daySummary.Value.All(d => d.ActiveTime == TimeSpanSeconds.Zero))
        {
            if (attendanceFilter != 1 && isSingleUser == false)
            {
                return null;
            }
            if (date > today)
            {
                return new AttendanceUser(groupDayWorkSummary.Key.Name, AttendanceStatus.NoData, false, false);
            }
            return new AttendanceUser(groupDayWorkSummary.Key.Name, AttendanceStatus.Absent, false, false);
        }
        // Active users are reported only for filter 0, unless in single-user mode.
        if (attendanceFilter != 0 && isSingleUser == false)
        {
            return null;
        }

        // Despite its name, startTime holds the duration between the averaged start and end times,
        // both computed with dayStartShift; the null-forgiving Value assumes averages exist once
        // active time is non-zero.
        var startTime = RangeService.GetDuration(
            (int)daySummary.Value.AverageStartTime(s => s.DayInterval?.Start, dayStartShift)!.Value.ToTimeSpanSeconds(),
            (int)daySummary.Value.AverageEndTime(s => s.DayInterval?.End, dayStartShift)!.Value.ToTimeSpanSeconds());
        // For example, with a duration of 1800 seconds and a minimum of 3600, present is false and
        // late is true; the two flags are always opposite.
        var present = startTime >= minActiveTimeInSeconds;
        var late = !present;
        return new AttendanceUser(groupDayWorkSummary.Key.Name, AttendanceStatus.Active, present, late);
    }

    private static LeaveTypeWithUsernames[]? GetLeaveTypesWithUsers(IGrouping<string, LeavesByDate>[]? types)
    {
        var r = new List<LeaveTypeWithUsernames>();

        if (types == null || !types.Any())
        {
            return null;
        }

        foreach (var t in types)
        {
            // The first entry of each name group supplies the type, and only entries whose type
            // colour matches it contribute display names.
            var one = t.First();
            r.Add(new LeaveTypeWithUsernames(one.Type, t.Where(x => x.Type.Color == one.Type.Color).Select(x => x.DisplayName).ToArray()));
        }

        return r.ToArray();
    }
}
