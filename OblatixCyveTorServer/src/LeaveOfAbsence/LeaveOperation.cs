namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// What can be done with a leave.
/// </summary>
public enum LeaveOperation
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
