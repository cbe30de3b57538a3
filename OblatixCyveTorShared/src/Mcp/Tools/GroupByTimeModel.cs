namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// The time buckets a summary is split into.
/// </summary>
public enum GroupByTimeModel
{
    Year,
    Month,
    Week,
    Day
}
