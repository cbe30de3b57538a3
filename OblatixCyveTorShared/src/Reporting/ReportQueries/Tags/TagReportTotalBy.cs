namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;

/// <summary>
/// The periods of a tag report's columns: a day, week, month or year each, or one for the whole
/// time.
/// </summary>
public enum TagReportTotalBy
{
    Day,
    Week,
    Month,
    Year,
    Total
}
