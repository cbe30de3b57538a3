namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// What the current user may do with a leave (null status: one not created yet). Everyone may
/// see their own leave, editors of the leave's user theirs, and all leave when users may see each
/// other's. Without approval, the owner and editors create, change and delete. With approval:
/// a pending leave is changed or deleted by its owner or an editor and approved or declined by an
/// editor; an approved one is asked to be deleted by its owner and changed or deleted by an editor;
/// a delete request is withdrawn by its owner and approved or declined by an editor. An editor acts
/// as approver on their own leave only when they may skip approval.
/// </summary>
public static class AllowedLeaveOperations
{
    public static IReadOnlySet<LeaveOperation> Get(int currentUserId, int leaveUserId, bool usersCanSeeOtherUsersLeaves, LeaveApprovalStatus? approvalStatus,
        bool canEditLeaveUser, bool canSkipApproval, bool approvalRequired)
    {
        var isOwner = currentUserId == leaveUserId;
        var canChange = isOwner || canEditLeaveUser;
        var canApprove = canEditLeaveUser && (!isOwner || canSkipApproval);
        var operations = new HashSet<LeaveOperation>();

        if (isOwner || canEditLeaveUser || usersCanSeeOtherUsersLeaves)
        {
            operations.Add(LeaveOperation.View);
        }

        if (approvalStatus == null)
        {
            Add(canChange, LeaveOperation.Create);
        }
        else if (!approvalRequired)
        {
            Add(canChange, LeaveOperation.Update, LeaveOperation.Delete);
        }
        else if (approvalStatus is LeaveApprovalStatus.Pending or LeaveApprovalStatus.None)
        {
            Add(canChange, LeaveOperation.Update, LeaveOperation.Delete);
            Add(canApprove, LeaveOperation.Approve, LeaveOperation.Deny);
        }
        else if (approvalStatus == LeaveApprovalStatus.DeleteRequested)
        {
            Add(isOwner, LeaveOperation.CancelDelete);
            Add(canApprove, LeaveOperation.ApproveDelete, LeaveOperation.DenyDelete);
        }
        else
        {
            Add(isOwner, LeaveOperation.RequestDelete);
            Add(canApprove, LeaveOperation.Update, LeaveOperation.Delete);
        }

        return operations;

        void Add(bool allowed, params LeaveOperation[] allowedOperations)
        {
            if (allowed)
            {
                operations.UnionWith(allowedOperations);
            }
        }
    }
}
