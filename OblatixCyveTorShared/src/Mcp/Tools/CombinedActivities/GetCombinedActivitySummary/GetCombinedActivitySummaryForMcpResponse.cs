/*
 * Result of the combined-activity summary tool: a note, the total duration, the summary table, the
 * activities, timelines and groups tables, optional time buckets, a day-start shift and a first
 * day of week.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;

public record GetCombinedActivitySummaryForMcpResponse(string? Notes = null, TimeSpan? TotalDuration = null, McpTableModel CombinedActivitySummaries = null!,
    McpTableModel Activities = null!, McpTableModel Timelines = null!, McpTableModel Groups = null!, McpTableModel? TimeBuckets = null, TimeSpan? DayStartShift = null,
    DayOfWeek? FirstDayOfWeek = null);
