/*
 * Builds the attendance report model for a date range. Per-day items are built first, and the
 * header and legend are then both derived from that same item array. The legend makes one pass
 * over the items to total users and days. It then groups the work-day leave entries by leave type
 * and counts usernames for each type.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

public class AttendanceDetails
{
    public required AttendanceHeader Header { get; set; }
    public required AttendanceDetailsItem[] Items { get; set; }
    public required AttendanceLegend Legend { get; set; }

     /// <summary>
     /// Forwards every input to item creation. The callee takes attendanceFilter after leaves
     /// rather than after minActiveTimeInSeconds, so keep the argument order in step when changing
     /// either signature.
     /// </summary>
     public static AttendanceDetails CreateFromResult(DateOnly fromDate,
        DateOnly toDate,
        DateOnly today,
        int minActiveTimeInSeconds,
        int attendanceFilter,
        RangeService rangeService,
        LeaveWithUser[] leaves,
        bool isSingleUSer,
        IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays,
        IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays,
        Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries,
        DayStartShift dayStartShift)
    {
        var items = AttendanceDetailsItem.CreateFromResult(fromDate,
            toDate,
            today,
            minActiveTimeInSeconds,
            rangeService,
            leaves,
            attendanceFilter,
            isSingleUSer,
            workFreeDays,
            additionalWorkDays,
            groupedDayWorkSummaries,
            dayStartShift);

        var attendanceLegendData = CreateAttendanceLegendData(items);

        return new AttendanceDetails
        {
            Header = new AttendanceHeader(items),
            Items = items,
            Legend = attendanceLegendData
        };
    }

    /// <summary>
    /// Starts from a fresh legend and accumulates into it, so counts cover only the items passed
    /// in. A null Users list adds 0.
    /// </summary>
    private static AttendanceLegend CreateAttendanceLegendData(AttendanceDetailsItem[] attendanceDetailsViewModelItems)
    {
        var attendanceLegend = new AttendanceLegend();
        foreach (var attendanceDetailsViewModelItem in attendanceDetailsViewModelItems)
        {
            // Absent users are counted only on WorkDay items. For example, two work days with 3
            // absent users each give 6, while absent users on a weekend add nothing.
            attendanceLegend.AbsentDaysCount += attendanceDetailsViewModelItem.Users?.Count(
                x => x?.AttendanceStatus == AttendanceStatus.Absent &&
                     attendanceDetailsViewModelItem.DayType.Type == DayWorkType.WorkDay) ?? 0;

            // Active users are counted on every day type, including weekends and work-free days.
            attendanceLegend.ActiveDaysCount += attendanceDetailsViewModelItem.Users?.Count(x =>
                x?.AttendanceStatus == AttendanceStatus.Active) ?? 0;

            // Weekends and work-free days count days, not users, so each item adds at most 1 to
            // either total.
            attendanceLegend.WeekendsCount = attendanceDetailsViewModelItem.DayType.Type switch
            {
                DayWorkType.Weekend => attendanceLegend.WeekendsCount + 1,
                _ => attendanceLegend.WeekendsCount
            };
            
            attendanceLegend.WorkFreeDaysCount = attendanceDetailsViewModelItem.DayType.Type switch
            {
                DayWorkType.WorkFreeDay => attendanceLegend.WorkFreeDaysCount + 1,
                _ => attendanceLegend.WorkFreeDaysCount
            };
        }

        // Takes leave entries only from WorkDay items whose list is non-null. Leave on weekends or
        // work-free days never reaches Types.
        var typesArray = attendanceDetailsViewModelItems
            .Where(x => x is { LeaveTypesWithUsers: not null, DayType.Type: DayWorkType.WorkDay })
            .SelectMany(x => x.LeaveTypesWithUsers ?? [])
            .ToArray();

        // With no such entries, Types keeps whatever the new legend starts with.
        if (typesArray.Any())
        {
            var typesGrouped = typesArray.GroupBy(x => x.Type);
            attendanceLegend.Types = CreateTypes(typesGrouped);
        }

        return attendanceLegend;
    }

    static LeaveByTypeTotalWorkDays[] CreateTypes(
        IEnumerable<IGrouping<LeaveTypeModel, LeaveTypeWithUsernames>> types)
    {
        // Each group uses its first entry's Type and sums Usernames lengths across all its
        // entries. For example, entries with 2 and 3 usernames give a total of 5.
        return types.Select(type => (type, First: type.First()))
            .Select(t => new LeaveByTypeTotalWorkDays(t.First.Type, (decimal)t.type.Sum(x => x.Usernames.Length)))
            .ToArray();
    }
}

public record AttendanceUser(string DisplayName, AttendanceStatus AttendanceStatus, bool IsOverLimit,
    bool IsUnderLimit);
