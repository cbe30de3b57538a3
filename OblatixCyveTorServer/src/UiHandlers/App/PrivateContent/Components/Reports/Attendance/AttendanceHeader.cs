/*
 * Builds report-wide attendance totals in one of two ways: by summing counts already computed on
 * summary items, or by counting users day by day on detail items. The workday percentage is then
 * derived from those totals.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;
public class AttendanceHeader
{
    public int TotalWorkdays { get; set; }

    public int TotalActiveWorkdays { get; set; }

    public int TotalAbsentWorkdays { get; set; }

    public int TotalActiveWorkFreeDays { get; set; }

    public int TotalLeaveDays { get; set; }

    public decimal? PercentWorkdaysWorked
    {
        get
        {
            // Returns null when there are no workdays, which avoids dividing by zero. For example,
            // 15 active days out of 20 workdays gives 75.
            if (TotalWorkdays > 0)
            {
                return ((decimal)TotalActiveWorkdays / TotalWorkdays) * 100;
            }

            return null;
        }
    }

    public AttendanceHeader(AttendanceItem[] items)
    {
        TotalWorkdays = items.Sum(x => x.TotalWorkdayCount);
        TotalActiveWorkdays = items.Sum(x => x.ActiveWorkdayCount);
        TotalAbsentWorkdays = items.Sum(x => x.AbsentWorkdayCount);
        TotalActiveWorkFreeDays = items.Sum(x => x.ActiveWorkFreeDayCount);
        TotalLeaveDays = items.Sum(x => x.LeaveWorkdaysCount);
    }

    public AttendanceHeader(AttendanceDetailsItem[] items)
    {
        // Every user on a workday counts once, whatever their status.
        TotalWorkdays = items.Sum(x => x.Users?.Count(_ => x.DayType.Type == DayWorkType.WorkDay) ?? 0);
        TotalActiveWorkdays = items.Sum(x => x.Users?.Count(u => u?.AttendanceStatus == AttendanceStatus.Active) ?? 0);
        // An absent user whose DisplayName appears in any leave type's Usernames is left out here,
        // because that day counts as leave instead.
        TotalAbsentWorkdays = items.Sum(x => x.Users?.Count(u => u?.AttendanceStatus == AttendanceStatus.Absent && (x.LeaveTypesWithUsers == null || !x.LeaveTypesWithUsers.Any(l => l.Usernames.Contains(u?.DisplayName)))) ?? 0);
        // Only days whose type is the default DayWorkType value count as work-free.
        TotalActiveWorkFreeDays = items.Sum(x => (x.DayType.Type == default(DayWorkType) && x.Users != null) ? x.Users.Count(u => u?.AttendanceStatus == AttendanceStatus.Active) : 0);
        // Only workdays are counted, and every username under every leave type is added, so a user
        // listed under two leave types counts twice.
        TotalLeaveDays = items.Where(x => x.DayType.Type == DayWorkType.WorkDay).Sum(x => x.LeaveTypesWithUsers?.Sum(l => l.Usernames.Length) ?? 0);
    }
}
