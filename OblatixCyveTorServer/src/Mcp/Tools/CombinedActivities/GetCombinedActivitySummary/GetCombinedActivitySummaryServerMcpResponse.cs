/*
 * Carries the combined activity summary back to the MCP client as a set of related tables rather
 * than nested objects. Summary rows point into the Activities table through activityRef, and
 * activities point into Timelines and Groups through timelineRef and groupRef, so a client must
 * join on the ref columns to read names and keys. The four main tables are declared non-null
 * through null! defaults. TimeBuckets, DayStartShift and FirstDayOfWeek are nullable and are
 * described as filled only when time grouping applies.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;

/// <summary>
///     Combined activity summary with combined activity summaries and referenced entities.
///     Activities table is referenced by combined activity summaries; timelines and groups are referenced by activities.
/// </summary>
public record GetCombinedActivitySummaryServerMcpResponse(
    [Description("Result notes.")]
    string? Notes = null,
    [Description("Total duration of all summaries.")]
    TimeSpan? TotalDuration = null,
    [Description("Combined activity summaries table. Fields: duration, timeBucketRef, activityRef.")]
    McpTableModel CombinedActivitySummaries = null!,
    [Description("Activities table. Contains activities referenced by the parent table. Fields: ref, name, notes, groupRef, timelineRef.")]
    McpTableModel Activities = null!,
    [Description("Timelines table. Contains timelines referenced by activities table. Fields: ref, key, type.")]
    McpTableModel Timelines = null!,
    [Description("Groups table. Contains groups referenced by activities table. Fields: ref, key, name, summaryType.")]
    McpTableModel Groups = null!,
    [Description(
        "Time buckets table when groupByTime is specified. Columns: ref, datetime, totalDuration.")]
    McpTableModel? TimeBuckets = null,
    [Description("Day start shift applied to time buckets (and date range), if any.")]
    TimeSpan? DayStartShift = null,
    [Description("First day of the week, if grouping by week.")]
    DayOfWeek? FirstDayOfWeek = null)
{
    /// <summary>
    /// The tool returns the result of this method. It copies the mediator response into this record
    /// positionally, nine values in all, so the order must follow this record's parameters. Four
    /// McpTableModel tables sit side by side, and swapping any two of them would still compile.
    /// </summary>
    [UsedImplicitly]
    public static GetCombinedActivitySummaryServerMcpResponse CreateFromMediatorResponse(
        GetCombinedActivitySummaryForMcpResponse response)
        => new(
            response.Notes,
            response.TotalDuration,
            response.CombinedActivitySummaries,
            response.Activities,
            response.Timelines,
            response.Groups,
            response.TimeBuckets,
            response.DayStartShift,
            response.FirstDayOfWeek);
}
