using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

/// <summary>
/// The totals beside an attendance calendar: absent and active user-days, weekends, work-free
/// days, and the leave by type.
/// </summary>
public class AttendanceLegend
{
    public int AbsentDaysCount { get; set; }

    public int ActiveDaysCount { get; set; }

    public int WeekendsCount { get; set; }

    public int WorkFreeDaysCount { get; set; }

    public LeaveByTypeTotalWorkDays[] Types { get; set; } = [];
}

/// <summary>
/// A user's day in the attendance calendar: active, absent, or no data (a day to come).
/// </summary>
public enum AttendanceStatus
{
    Active,
    Absent,
    NoData
}
