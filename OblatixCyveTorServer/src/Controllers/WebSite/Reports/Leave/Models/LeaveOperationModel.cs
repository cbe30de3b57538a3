/*
 * The actions on a leave, including requesting, approving or denying its deletion.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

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
