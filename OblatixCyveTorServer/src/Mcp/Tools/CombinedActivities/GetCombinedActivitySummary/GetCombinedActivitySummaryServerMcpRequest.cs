/*
 * Defines the arguments an MCP client sends to ask for a combined activity summary, and converts
 * them into the shared mediator request. The Description text on each positional parameter feeds
 * the tool's argument schema, so rewording it changes what clients are told to send, including the
 * '<output table>/<column>' field syntax and the OData filter examples with separate iterator
 * variables per timeline. Only Fields, FromDate and ToDate are required. Every other argument has
 * a default: null means no filter, no time grouping, no minimum duration or the current user, and
 * MaxRowCount defaults to 10000. The record does not check dates, ranges or filter syntax itself;
 * it only carries the values to the mediator.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivitySummary;

/// <summary>
///     Request to get combined activity summary.
///     Returns summaries of activities across all timelines with configurable field selection.
/// </summary>
public record GetCombinedActivitySummaryServerMcpRequest(
    [Description(
        """
        Fields to include. Each field name is '<output table>/<column>'. Available fields: activity/name, activity/notes, activity/virtualDesktop, activity/workplace, activity/remoteClientAddress, activity/gitRepository, activity/gitBranch, timeline/key, timeline/type, group/key, group/name, group/summaryType.
        By default use suggested fields from get timeline and summary type tool.
        Examples:
        - activity names for all timelines: '{"name": "activity/name"}'
        - group names for WebSite summary type: '{"name": "group/name", "summaryType": "WebSite"}'
        - activity names for application timeline: '{"name": "activity/name", "timelineType": "CyveTor\Applications"}'
        - notes for Tag summary type: '{"name": "activity/notes", "summaryType": "Tag"}'

        """)]
    FieldToInclude[] Fields,
    [Description("From date (inclusive). Format: YYYY-MM-DD")]
    DateOnly FromDate,
    [Description("To date (inclusive). Format: YYYY-MM-DD")]
    DateOnly ToDate,
    [Description(
        "Summary types filter. Use null for all summary types. This filter is applied to activities before combining them.")]
    SummaryTypeModel[]? SummaryTypes = null,
    [Description("Timeline key filter. Use null for all timelines. This filter is applied to activities before combining them.")]
    string[]? TimelineKeys = null,
    [Description("Group key filter. Use null for all groups. This filter is applied to activities before combining them.")]
    string[]? GroupKeys = null,
    [Description(
        "OData $filter expression to filter activities. All fields can be used. DateTime values use ISO 8601 format: " +
        "local times 'YYYY-MM-DDTHH:MM:SS' (with quotes), UTC times YYYY-MM-DDTHH:MM:SSZ (no quotes).\n" +
        "## Common Filter Patterns\n" +
        "Single timeline filters:\n" +
        "- activities with Chrome activity: " +
        "activities/any(a: contains(a/name, 'Chrome'))\n" +
        "- filter by application name: " +
        "activities/any(a: a/group/name eq 'Google Chrome')\n" +
        "- website activity only: " +
        "activities/any(a: a/group/summaryType eq 'WebSite')\n" +
        "Multi-timeline filters (use different iterator variables a, b, c for each condition):\n" +
        "- Chrome AND GitHub website: " +
        "activities/any(a: a/group/summaryType eq 'Application' and a/group/name eq 'Google Chrome') and " +
        "activities/any(b: b/group/summaryType eq 'WebSite' and b/group/name eq 'github.com')\n" +
        "- active time with VS Code: " +
        "activities/any(a: a/group/summaryType eq 'ComputerUsage' and a/name eq 'Active') and " +
        "activities/any(b: b/group/name eq 'Visual Studio Code')\n" +
        "- afternoon blocks with 'meeting': " +
        "startTime gt 2025-11-27T12:00:00 and activities/any(a: contains(a/name, 'meeting'))\n" +
        "## Important\n" +
        "When filtering across multiple timelines, use different iterator variables (a, b, c) because each activity comes from a different timeline.")]
    string? Filter = null,
    [Description("Group by time interval into time buckets. Use null for no grouping.")]
    CombinedActivitySummaryGroupByTime? GroupByTime = null,
    [Description("Minimum summary row duration filter. Null for all durations.")]
    TimeSpan? MinDuration = null,
    [Description("User ID whose data to return. Defaults to the current user when not specified.")]
    int? UserId = null,
    [Description("Maximum total number of summary rows to return. Default is 10000. Valid range is 1 to 10000.")]
    int MaxRowCount = 10000)
{
    // The tool method calls this to turn the client's arguments into the mediator request. It
    // copies all eleven values positionally, so the order here must match the mediator request's
    // constructor parameters. Several neighbours share a type: FromDate and ToDate are both
    // DateOnly, and TimelineKeys and GroupKeys are both string arrays. Swapping either pair would
    // still compile and would silently apply the wrong date bounds or the wrong filter, so reorder
    // with care.
    [UsedImplicitly]
    public GetCombinedActivitySummaryForMcpRequest CreateMediatorRequest() => new(
        Fields,
        FromDate,
        ToDate,
        SummaryTypes,
        TimelineKeys,
        GroupKeys,
        Filter,
        GroupByTime,
        MinDuration,
        UserId,
        MaxRowCount);
}
