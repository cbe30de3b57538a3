namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// Where a leave stands: waiting for its approver, approved, needing no approval, or approved and
/// asked to be deleted. None is the status of a leave stored without one.
/// </summary>
public enum LeaveApprovalStatus
{
    None,
    Pending,
    PendingApproval = Pending,
    Approved,
    NotRequired,
    DeleteRequested
}
