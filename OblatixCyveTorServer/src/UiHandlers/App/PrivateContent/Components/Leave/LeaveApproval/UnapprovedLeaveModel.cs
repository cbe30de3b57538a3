/*
 * Describes one leave awaiting approval as sent to the UI, with its working-day count and its
 * timestamp as text.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave.LeaveApproval;

public record UnapprovedLeaveModel(
    int Id,
    LeaveUserModel User,
    LeaveTypeModel LeaveType,
    DateOnly From,
    DateOnly To,
    LeaveApprovalStatusModel? Approved,
    int? ApproverId,
    string? ApproverNotes,
    decimal NoOfWorkingDays,
    string Timestamp
)
{}
