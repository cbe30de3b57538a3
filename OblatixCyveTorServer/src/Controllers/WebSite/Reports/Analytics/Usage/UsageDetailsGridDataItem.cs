using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage;

/// <summary>
/// A day of a usage report: seconds active and away, the active share, the breaks, the kind of
/// day and the leave on it.
/// </summary>
public class UsageDetailsGridDataItem
{
    public DateTime Date { get; set; }

    public int? Active { get; set; }

    public int? Away { get; set; }

    public double? PercentActive { get; set; }

    public int? Interruptions { get; set; }

    public DayWorkTypeInfoModel? DayType { get; set; }

    public LeaveType? LeaveType { get; set; }
}
