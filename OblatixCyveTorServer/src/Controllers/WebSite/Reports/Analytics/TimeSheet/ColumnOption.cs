using Oblatix.CyveTor.Shared.TimeSheet;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

/// <summary>
/// A column a timesheet is grouped by, with its header.
/// </summary>
public record ColumnOption(ColumnType ColumnType, string Name);
