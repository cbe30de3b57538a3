/*
 * Result of the group summary tool: a note, the total duration, the time bucket and group summary
 * tables, the day-start shift and the first day of week.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetGroupSummary;

public record GetGroupSummaryForMcpResponse(string? Notes = null, TimeSpan? TotalDuration = null, McpTableModel? TimeBuckets = null, McpTableModel? GroupSummaries = null,
    TimeSpan? DayStartShift = null, DayOfWeek? FirstDayOfWeek = null);
