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

    /// <summary>
    /// The notes, each with the start of the (shifted) day of the time it was written for.
    /// </summary>
    internal List<(DateTime DayStart, string Comment)> DatedComments { get; } = [];

    /// <summary>
    /// The notes of the days that start in from..to (open where not given), each once.
    /// </summary>
    public IEnumerable<string> GetDistinctCommentsInRange(DateTime? from, DateTime? to) =>
        DatedComments.Where(c => (from == null || c.DayStart >= from) && (to == null || c.DayStart < to)).Select(c => c.Comment).Distinct();

    /// <summary>
    /// The row's values in the group columns, those with any text, joined with ", ".
    /// </summary>
    public static string GetDisplayName(TagNode node) => string.Join(", ", node.Values.Values.Select(v => v?.ToString()).Where(v => !string.IsNullOrEmpty(v)));
}
