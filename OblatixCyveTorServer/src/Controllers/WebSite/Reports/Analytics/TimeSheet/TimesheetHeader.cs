namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

/// <summary>
/// A header of a timesheet: the kind of column (a column type, or the translated name of the
/// occurrence, totals or notes columns) and what it shows.
/// </summary>
public record TimesheetHeader(string Type, object Value);
