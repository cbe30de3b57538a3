/*
 * The UI's names of the actions on a leave, including its delete-request steps.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

public enum LeaveOperationModel
{
    Create,
    View,
    Update,
    Delete,
    Approve,
    Deny,
    RequestDelete,
    CancelDelete,
    ApproveDelete,
    DenyDelete
}
