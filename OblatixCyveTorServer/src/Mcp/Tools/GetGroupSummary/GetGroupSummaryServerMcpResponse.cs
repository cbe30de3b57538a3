/*
 * Shapes the group-summary MCP tool output: optional notes, an overall duration, a time-bucket
 * table and a summary table. It also carries the day-start shift and first weekday used for
 * bucketing. Every member defaults to null, and the factory copies all of them from the mediator
 * response.
 */
using System;
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetGroupSummary;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetGroupSummary;

/// <summary>
/// Per its descriptions, summary rows point at bucket rows through timeBucketRef, which matches the
/// ref column of TimeBuckets.
/// </summary>
public record GetGroupSummaryServerMcpResponse(
    [property: Description("Result notes.")]
    string? Notes = null,
    [property: Description("Total duration of all groups.")]
    TimeSpan? TotalDuration = null,
    [property: Description("Time buckets table. Each date represents bucket interval start date. Columns: ref, date, totalDuration.")]
    McpTableModel? TimeBuckets = null,
    [property: Description("Summary table. Returns summaries ordered descending by time bucket (if any), then descending by duration. When groupByTime is specified, timeBucketRef column is also included.")]
    McpTableModel? GroupSummaries = null,
    [property: Description("Day start shift applied to time buckets, if any.")]
    TimeSpan? DayStartShift = null,
    [property: Description("First day of the week, if grouping by week.")]
    DayOfWeek? FirstDayOfWeek = null)
{
    /// <summary>
    /// Passes the six values positionally, so their order must follow this record's parameter list.
    /// </summary>
    public static GetGroupSummaryServerMcpResponse CreateFromMediatorResponse(
        GetGroupSummaryForMcpResponse response)
    {
        return new GetGroupSummaryServerMcpResponse(response.Notes, response.TotalDuration, response.TimeBuckets, response.GroupSummaries, response.DayStartShift, response.FirstDayOfWeek);
    }
}
