namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// Which slot of its schedule a timesheet e-mail was last sent for, and when it went out.
/// </summary>
public record TimesheetEmailReportingState(string Id, DateTime? LastReportScheduledUtcTime, DateTime? LastReportSentUtcTime);
