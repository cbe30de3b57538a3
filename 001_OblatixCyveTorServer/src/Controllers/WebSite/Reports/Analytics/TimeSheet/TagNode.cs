namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

/// <summary>
/// A row of a timesheet: its value in each group column (by column name), the time in each totals
/// column as tracked and as rounded (seconds), their sums, the first start and last end, and the
/// notes. The totals node sums the other rows.
/// </summary>
public class TagNode(Dictionary<string, object?> values, int totalsColumnCount, bool isTotalsNode = false)
{
    public bool IsTotalsNode { get; } = isTotalsNode;

    public object? this[string columnName] => Values.GetValueOrDefault(columnName);

    internal Dictionary<string, object?> Values { get; } = values;

    public DateTime? FirstOccurrence { get; set; }

    public DateTime? LastOccurrence { get; set; }

    public long[] ActualPartialTotals { get; } = new long[totalsColumnCount];

    public long[] RoundedPartialTotals { get; } = new long[totalsColumnCount];

    public long ActualTotal => ActualPartialTotals.Sum();

    public long Total => RoundedPartialTotals.Sum();

    public List<string> Comments { get; } = [];
}
