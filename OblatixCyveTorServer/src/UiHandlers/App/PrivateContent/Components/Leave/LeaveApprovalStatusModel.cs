/*
 * The UI's names of a leave's approval states.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

public enum LeaveApprovalStatusModel
{
    Pending,
    Approved,
    NotRequired,
    DeleteRequested
}
