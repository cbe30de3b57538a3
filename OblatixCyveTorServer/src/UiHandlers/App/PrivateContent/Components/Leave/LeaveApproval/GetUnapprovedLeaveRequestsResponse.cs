/*
 * Carries the unapproved leave models back to the caller.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave.LeaveApproval;

public record GetUnapprovedLeaveRequestsResponse(
    UnapprovedLeaveModel[] ApprovalLeaves
) {}
