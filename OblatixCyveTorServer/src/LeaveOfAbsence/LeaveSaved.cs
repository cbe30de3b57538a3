namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// A leave as it was (null when new) and as it was saved.
/// </summary>
public record LeaveSaved(Leave? Before, Leave After);
