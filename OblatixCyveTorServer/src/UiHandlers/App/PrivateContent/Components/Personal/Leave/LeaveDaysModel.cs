using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

/// <summary>
/// The working days of leave of one type.
/// </summary>
public record LeaveDaysModel(Components.Leave.LeaveTypeModel LeaveType, decimal Days)
{
    public static LeaveDaysModel Create(LeaveByTypeTotalWorkDays leaveByType) => new(Components.Leave.LeaveTypeModel.Create(leaveByType.LeaveType), leaveByType.TotalWorkDays);
}
