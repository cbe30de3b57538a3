using Oblatix.CyveTor.Shared.Timesheets;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// A timesheet e-mail as a user's settings keep it: what the timesheet holds, whom it goes to and
/// when, and when it was last changed.
/// </summary>
public record TimesheetEmailReportSettings(
    string Id,
    string Name,
    TimesheetEmailReportTimesheetSettings Timesheet,
    TimesheetEmailReportEmailSettings Email,
    ScheduleSettings Schedule,
    DateTime UpdatedUtcTime);

/// <summary>
/// The timesheet of an e-mail, its enums kept by name.
/// </summary>
public record TimesheetEmailReportTimesheetSettings(
    TimesheetDataSource[]? DataSources,
    string DateRangeType,
    string GroupBy,
    string TotalBy,
    bool IncludeFirstLastOccurrence,
    bool IncludeNotes,
    TimesheetRoundingSettings? Rounding,
    string Filter,
    bool OnlyBillable);

/// <summary>
/// The recipients of an e-mail and the file type (ExportType name) of its attachment.
/// </summary>
public record TimesheetEmailReportEmailSettings(string[] Recipients, string AttachmentType);
