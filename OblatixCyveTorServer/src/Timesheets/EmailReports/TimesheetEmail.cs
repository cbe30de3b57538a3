using Oblatix.CyveTor.Shared.DataExport;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// A timesheet e-mail ready to send: its name (the subject), the timesheet and where it goes.
/// </summary>
public record TimesheetEmail(string Name, TimesheetParameters Timesheet, TimesheetEmailReportEmail Email);

public record TimesheetEmailReportEmail(string[] Recipients, ExportType AttachmentType);
