namespace Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities;

/// <summary>
/// The time buckets a combined activity summary is split into.
/// </summary>
public enum CombinedActivitySummaryGroupByTime
{
    Year,
    Month,
    Week,
    Day,
    Hour
}
