/*
 * Defines the input record for the combined-activities MCP tool. The Description attributes on its
 * parameters are the text that callers see when they choose arguments. Fields and the from and to
 * times are required. The summary-type, timeline and group filters, the OData filter, the user id
 * and the row limit are optional and have defaults. CreateMediatorRequest copies every parameter,
 * in order, into the shared mediator request that the tool sends on, so this record does no
 * validation of its own.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities;
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;
using ModelContextProtocol.Server;
namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;

/// <summary>
/// Positional record: each parameter is also a property, and its Description text documents that
/// property for the tool's callers. The three key filters default to null, which their descriptions
/// define as no filtering. MaxRowCount defaults to 10_000.
/// </summary>
public record GetCombinedActivitiesServerMcpRequest(
    [Description("""
Fields to include. Each field name is '<output table>/<column>'. Available fields: activity/name, activity/notes, activity/virtualDesktop, activity/workplace, activity/remoteClientAddress, activity/gitRepository, activity/gitBranch, timeline/key, timeline/type, group/key, group/name, group/summaryType, screenshot/sequence, screenshot/time, screenshot/width, screenshot/height, screenshot/fileSize, screenshot/mimeType, environment/id.
When screenshot fields are requested, combined activities include a screenshotRefs column and the response includes a screenshots table.
When environment fields are requested, the timelines table includes environmentRef, the screenshots table includes environmentRef (when screenshots are also requested), and the response includes an environments table.
By default use suggested fields from get timeline and summary type tool.
Examples:
- activity names for all timelines: '{"name": "activity/name"}'
- group names for WebSite summary type: '{"name": "group/name", "summaryType": "WebSite"}'
- activity names for application timeline: '{"name": "activity/name", "timelineType": "CyveTor\Applications"}'
- notes for Tag summary type: '{"name": "activity/notes", "summaryType": "Tag"}'
- screenshot times: '{"name": "screenshot/time"}'

""")]
    FieldToInclude[] Fields,

    [Description("From time. Format: 'YYYY-MM-DDTHH:MM:SS'")]
    string FromTime,

    [Description("To time. Format: 'YYYY-MM-DDTHH:MM:SS'")]
    string ToTime,

    [Description("Summary types filter. Use null for all summary types. This filter is applied to activities before combining them.")]
    SummaryTypeModel[]? SummaryTypes = null,

    [Description("Timeline key filter. Use null for all timelines. This filter is applied to activities before combining them.")]
    string[]? TimelineKeys = null,

    [Description("Group key filter. Use null for all groups. This filter is applied to activities before combining them.")]
    string[]? GroupKeys = null,

    [Description("""
OData $filter expression to filter activities. All fields except ref fields can be used. Filters are applied BEFORE field filtering, so filters apply to original activities blocks. After filtering, adjacent blocks with identical field values are merged. DateTime values use ISO 8601 format: local times 'YYYY-MM-DDTHH:MM:SS' (with quotes), UTC times YYYY-MM-DDTHH:MM:SSZ (no quotes).
## Common Filter Patterns
Single timeline filters:
- activities with Chrome activity: activities/any(a: contains(a/name, 'Chrome'))
- filter by application name: activities/any(a: a/group/name eq 'Google Chrome')
- website activity only: activities/any(a: a/group/summaryType eq 'WebSite')
Multi-timeline filters (use different iterator variables a, b, c for each condition):
- Chrome AND GitHub website: activities/any(a: a/group/summaryType eq 'Application' and a/group/name eq 'Google Chrome') and activities/any(b: b/group/summaryType eq 'WebSite' and b/group/name eq 'github.com')
- active time with VS Code: activities/any(a: a/group/summaryType eq 'ComputerUsage' and a/name eq 'Active') and activities/any(b: b/group/name eq 'Visual Studio Code')
- afternoon blocks with 'meeting': startTime gt 2025-11-27T12:00:00 and activities/any(a: contains(a/name, 'meeting'))
Screenshot filters (screenshots are loaded only when a screenshot/* field is selected or 'screenshots/' appears in the filter):
- blocks with any high-resolution screenshot: screenshots/any(s: s/width gt 1920)
- blocks with a PNG screenshot: screenshots/any(s: s/mimeType eq 'image/png')
Environment filters via timeline:
- activities from a specific environment: activities/any(a: a/timeline/environmentId eq '3fa85f64-5717-4562-b3fc-2c963f66afa6')
## Important
When filtering across multiple timelines, use different iterator variables (a, b, c) because each activity comes from a different timeline.
""")]
    string? Filter = null,

    [Description("User ID whose data to return. Defaults to the current user when not specified.")]
    int? UserId = null,

    [Description("Maximum total number of summary rows to return. Default is 10000. Valid range is 1 to 10000.")]
    int MaxRowCount = 10_000
)
{
    // Builds the mediator request by position, so the argument order here must match the parameter
    // order of GetCombinedActivitiesForMcpRequest. FromTime and ToTime are both strings, so
    // swapping them would still compile. Values pass through as received: the times stay unparsed
    // strings, the 1 to 10000 range stated for MaxRowCount is not checked here, and null filters
    // stay null.
    public GetCombinedActivitiesForMcpRequest CreateMediatorRequest()
    {
        return new(Fields, FromTime, ToTime, SummaryTypes, TimelineKeys, GroupKeys, Filter, UserId, MaxRowCount);
    }
}
