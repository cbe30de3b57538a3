/*
 * Maps server-side leave approval statuses to the model enum used by the UI handlers; the nullable
 * overload returns null for no status and otherwise delegates to the non-nullable mapping.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

public static class LeaveApprovalStatusModelExtensions
{
    public static LeaveApprovalStatusModel? ToLeaveApprovalStatusModel(this LeaveApprovalStatus? leaveApprovalStatus) =>
        leaveApprovalStatus.HasValue ? leaveApprovalStatus.Value.ToLeaveApprovalStatusModel() : null;
    
    /// <summary>
    /// None is folded into Pending, so the model has no separate "none" state, and any value
    /// outside the listed members (for example an integer cast to the enum) throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static LeaveApprovalStatusModel ToLeaveApprovalStatusModel(this LeaveApprovalStatus leaveApprovalStatus) =>
        leaveApprovalStatus switch
        {
            LeaveApprovalStatus.Pending or LeaveApprovalStatus.None => LeaveApprovalStatusModel.Pending,
            LeaveApprovalStatus.Approved => LeaveApprovalStatusModel.Approved,
            LeaveApprovalStatus.NotRequired => LeaveApprovalStatusModel.NotRequired,
            LeaveApprovalStatus.DeleteRequested => LeaveApprovalStatusModel.DeleteRequested,
            var _ => throw new ArgumentOutOfRangeException(nameof(leaveApprovalStatus), leaveApprovalStatus, null)
        };
}
