namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// The leave of the users (all without UserIds) that touches From..To; with OnlyApproved, only
/// leave that counts (approved, or needing no approval).
/// </summary>
public record LeaveQuery(int[]? UserIds, DateOnly From, DateOnly To, bool OnlyApproved = true);
