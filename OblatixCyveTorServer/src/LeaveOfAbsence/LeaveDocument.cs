/*
 * Maps a Leave to a storable document and back. Create copies every field and writes the timestamp
 * as text; CreateLeave parses it back and can rewrite the approval status.
 */
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// A leave as it is stored; its owner (UserId) and timestamp are the document's metadata.
/// </summary>
public class LeaveDocument
{
    public int Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// Text form of the leave's RandomSequence. CreateLeave forces the parse result to non-null, so
    /// this must hold a parsable value.
    /// </summary>
    public string Timestamp { get; set; } = "";
    /// <summary>
    /// Set to the current UTC time in Create; CreateLeave does not carry it back into the Leave.
    /// </summary>
    public DateTime UpdatedUtcTime { get; set; }
    public int LeaveTypeId { get; set; }
    public DateOnly From { get; set; }
    public DateOnly To { get; set; }
    /// <summary>
    /// May be null. A transformation passed to CreateLeave can map null, or any stored status, to a
    /// definite one.
    /// </summary>
    public LeaveApprovalStatus? ApprovalStatus { get; set; }
    public DayFractionType DayFractionType { get; set; }
    public int? ApproverId { get; set; }
    public string? ApproverNotes { get; set; }

    public static LeaveDocument Create(Leave leave) => new()
    {
        Id = leave.Id,
        UserId = leave.UserId,
        Timestamp = leave.Timestamp.Format(),
        UpdatedUtcTime = DateTime.UtcNow,
        LeaveTypeId = leave.LeaveTypeId,
        From = leave.From,
        To = leave.To,
        ApprovalStatus = leave.ApprovalStatus,
        DayFractionType = leave.DayFractionType,
        ApproverId = leave.ApproverId,
        ApproverNotes = leave.ApproverNotes
    };

    /// <summary>
    /// The stored status, or what the transformation makes of it.
    /// </summary>
    public Leave CreateLeave(Func<LeaveApprovalStatus?, LeaveApprovalStatus>? approvalStatusTransformation) =>
        new(Id, UserId, LeaveTypeId, From, To, approvalStatusTransformation == null ? ApprovalStatus : approvalStatusTransformation(ApprovalStatus), DayFractionType,
            ApproverId, ApproverNotes, RandomSequence.Parse(Timestamp)!);
}
