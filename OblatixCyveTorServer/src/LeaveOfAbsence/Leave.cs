using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// A user's leave of one type from one day to another (both included), whole or half days, with
/// its approval status and approver. Timestamp changes with each save.
/// </summary>
public record Leave(int Id, int UserId, int LeaveTypeId, DateOnly From, DateOnly To, LeaveApprovalStatus? ApprovalStatus, DayFractionType DayFractionType,
    int? ApproverId, string? ApproverNotes, RandomSequence Timestamp)
{
    /// <summary>
    /// A leave not stored yet, with an id of its own.
    /// </summary>
    public static Leave CreateNew(int userId, int leaveTypeId, DateOnly from, DateOnly to, LeaveApprovalStatus approvalStatus, DayFractionType dayFractionType, int? approverId) =>
        new(Random.Shared.Next(1, int.MaxValue), userId, leaveTypeId, from, to, approvalStatus, dayFractionType, approverId, null, RandomSequence.First());
}
