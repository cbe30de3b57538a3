namespace Oblatix.CyveTor.Shared.Timesheets;

/// <summary>
/// Whose timelines a timesheet reads: a team's members, a user's, or a user's on one device.
/// </summary>
public record TimesheetDataSource(int? TeamId = null, int? UserId = null, string? EnvironmentId = null);
