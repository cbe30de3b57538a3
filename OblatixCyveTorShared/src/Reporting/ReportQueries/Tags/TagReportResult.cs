namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;

/// <summary>
/// A tag report: the first day of each column's period, a row for each tag combination (its key),
/// and each row's seconds in each column (TotalSeconds[row][column]).
/// </summary>
public record TagReportResult(object[] Columns, TagReportRow[] Rows, long[][] TotalSeconds);

public record TagReportRow(string Key);
