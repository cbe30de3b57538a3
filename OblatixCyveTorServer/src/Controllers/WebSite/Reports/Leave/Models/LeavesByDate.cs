/*
 * Expands one leave into a row for each day it covers inside a requested range. Each row carries
 * the leave's type, approval, day fraction, owner's display name and id. It also carries a day
 * type built from the work-free days, the additional workdays and whether the day falls on a
 * weekend.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

/// <summary>
/// One day of a leave, with the kind of day it is.
/// </summary>
public record LeavesByDate(DateOnly Date, LeaveTypeModel Type, DayWorkTypeInfoModel DayType, LeaveApprovalStatus? LeaveApproved, DayFractionType DayFractionType, string DisplayName, int LeaveId)
{
    /// <summary>
    /// The days of the leave within from..to.
    /// </summary>
    public static IEnumerable<LeavesByDate> CreateFromResult(LeaveWithUser leave, RangeService rangeService, DateOnly from, DateOnly to,
        IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays, IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays)
    {
        // Clamps the leave to from..to by taking the later start and the earlier end, so a leave
        // 3..10 with range 5..20 gives the days of 5..10. GetAllDays is used here rather than
        // workdays, so weekend and work-free days also get rows.
        return rangeService.GetAllDays(leave.From > from ? leave.From : from, leave.To < to ? leave.To : to)
            .Select(d => new LeavesByDate(d, leave.LeaveType, DayWorkTypeInfoModel.Create(d, workFreeDays, additionalWorkDays, d.IsWeekend()), leave.Approved,
                leave.DayFractionType, leave.User.DisplayName, leave.Id));
    }
}
