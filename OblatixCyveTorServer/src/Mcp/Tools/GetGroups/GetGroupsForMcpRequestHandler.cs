/*
 * Answers the groups tool request. It selects timelines with GetTimelinesAsync, reads every
 * activity of them over the whole DateTime range and turns each activity into a group record of
 * list id, summary type, name and timeline. The distinct records are filtered with the OData
 * expression, stripped of their timeline when no timeline field was asked for, deduplicated again,
 * sorted and cut to MaxRowCount. Timelines go to a separate table that rows point to by number.
 * GetTimelinesAsync is public and static because the group summary handler shares it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetGroups;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetGroups;

/// <summary>
/// Lists the groups of the timelines' activities: a group's key is the id of its group list (the
/// same at every read), its name the tag combination or the activity's name.
/// </summary>
public class GetGroupsForMcpRequestHandler(
    ILogger<GetGroupsForMcpRequestHandler> logger,
    TimelineServiceHelper timelineServiceHelper,
    IActivityReader activityReader,
    IUserAccessor userAccessor)
    : IRequestHandler<GetGroupsForMcpRequest, GetGroupsForMcpResponse>
{
    /// <summary>
    /// "timeline/key" and "timeline/type" are not columns of the group table; either one adds the
    /// timelineRef column and picks columns of the timeline table.
    /// </summary>
    private static readonly string[] AllFields = ["key", "summaryType", "name", "timeline/key", "timeline/type"];

    private static readonly IReadOnlyDictionary<string, Func<(GroupModel Group, int? TimelineRef), object?>> FieldSelectors =
        new Dictionary<string, Func<(GroupModel Group, int? TimelineRef), object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["key"] = g => g.Group.Key,
            ["summaryType"] = g => g.Group.SummaryType,
            ["name"] = g => g.Group.Name,
            ["timelineRef"] = g => g.TimelineRef,
        };

    private static readonly IReadOnlyDictionary<string, Func<RefRow<GroupTimelineModel>, object?>> TimelineSelectors =
        new Dictionary<string, Func<RefRow<GroupTimelineModel>, object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ref"] = t => t.Ref,
            ["key"] = t => t.Data.Key,
            ["type"] = t => t.Data.Type,
        };

    private static readonly IEdmModel EdmModel;
    private static readonly IEdmEntitySet EntitySet;

    /// <summary>
    /// Registering GroupTimelineModel as a complex type lets filters use paths such as
    /// timeline/key.
    /// </summary>
    static GetGroupsForMcpRequestHandler()
    {
        var builder = new ODataConventionModelBuilder().EnableLowerCamelCase();
        builder.ComplexType<GroupTimelineModel>();
        var groups = builder.EntitySet<GroupModel>("Groups").EntityType;
        groups.HasKey(x => x.Key);
        EdmModel = builder.GetEdmModel();
        EntitySet = EdmModel.EntityContainer.FindEntitySet("Groups").MustNotBeNull();
    }

    public async Task<GetGroupsForMcpResponse> Handle(GetGroupsForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            McpRequestChecks.CheckFields(request.Fields, AllFields);

            McpRequestChecks.CheckMaxRowCount(request.MaxRowCount);

            var fields = request.Fields.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var includeTimelines = fields.Contains("timeline/key") || fields.Contains("timeline/type");
            var timelines = await GetTimelinesAsync(timelineServiceHelper, userAccessor, request.UserFilter, request.SummaryTypes, request.TimelineKeys, cancellationToken).ConfigureAwait(false);
            // The summary types are keyed by timeline key, both for the query and for looking up
            // each activity's summary type below.
            var summaryTypes = timelines.ToDictionary(t => t.Key.TimelineKey, t => t.Value);
            // The range from MinValue to MaxValue, marked as UTC, makes the query return every
            // activity of these timelines.
            var query = new GetActivitiesQuery.General(summaryTypes.Keys.ToArray(), DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc), DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc));
            // The key filter runs before mapping and compares the list id as a string. A null
            // activity name becomes "". The first Distinct merges repeated activities of one group
            // in one timeline, since the records compare by value.
            var groups = await activityReader.GetAsync(query, cancellationToken)
                .Where(a => request.GroupKeys == null || request.GroupKeys.Contains(a.GroupListId.ToString()))
                .Select(a => new GroupModel(a.GroupListId.ToString()!, summaryTypes[a.Timeline.TimelineKey].ToString(), a.Name ?? "", new GroupTimelineModel(a.Timeline.TimelineKey, a.Timeline.Schema.Type.Name)))
                .Distinct()
                .ToArrayAsync(cancellationToken).ConfigureAwait(false);
            // The filter runs while Timeline is still set, so timeline conditions work even when
            // no timeline field is returned. Dropping Timeline and running Distinct again then
            // merges a group that appears in two timelines into one row.
            var filtered = groups.ApplyODataFilter(request.Filter, EdmModel, EntitySet)
                .Select(g => includeTimelines ? g : g with { Timeline = null })
                .Distinct()
                .OrderBy(g => g.SummaryType).ThenBy(g => g.Name, StringComparer.OrdinalIgnoreCase).ThenBy(g => g.Timeline?.Key)
                .ToArray();

            var timelineRows = new TableRows<GroupTimelineModel>();
            // Take runs before GetOrAdd, so the timeline table holds only the timelines of
            // returned rows.
            var rows = filtered.Take(request.MaxRowCount).Select(g => (g, g.Timeline == null ? (int?) null : timelineRows.GetOrAdd(g.Timeline).Value)).ToArray();
            string[] columns = [..AllFields.Where(fields.Contains).Where(f => !f.StartsWith("timeline/")), ..includeTimelines ? ["timelineRef"] : Array.Empty<string>()];
            // The timeline table always starts with ref, followed by the requested timeline fields
            // in key, type order.
            string[] timelineColumns = ["ref", ..new[] { "key", "type" }.Where(f => fields.Contains("timeline/" + f))];
            // The count in the note is taken after merging, so it counts output rows rather than
            // activities.
            var notes = filtered.Length == 0 ? "No groups found."
                : filtered.Length > request.MaxRowCount ? $"Only the first {request.MaxRowCount} of {filtered.Length} groups are returned." : null;

            return new GetGroupsForMcpResponse(notes, McpTableFactory.Create(rows, columns, FieldSelectors, false),
                includeTimelines ? McpTableFactory.CreateIfNotEmpty(timelineRows.Rows(), timelineColumns, TimelineSelectors, false) : null);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting groups");
            return new GetGroupsForMcpResponse(e.Message);
        }
    }

    /// <summary>
    /// The timelines in the user filter that the current user may see, with those keys (all without
    /// keys), whose summary type is one of those (any without summary types), with their summary
    /// types.
    /// </summary>
    public static async Task<Dictionary<Timeline, SummaryTypeModel>> GetTimelinesAsync(TimelineServiceHelper timelineServiceHelper, IUserAccessor userAccessor, UserFilter userFilter,
        SummaryTypeModel[]? summaryTypes, string[]? timelineKeys, CancellationToken cancellationToken)
    {
        // A timeline whose type name has no summary type is dropped even when summaryTypes is
        // null.
        var timelines = await timelineServiceHelper.GetTimelinesInUserFilterAsync(userFilter, userAccessor, cancellationToken).ConfigureAwait(false);
        return timelines
            .Where(t => timelineKeys == null || timelineKeys.Contains(t.TimelineKey))
            .Select(t => (Timeline: t, SummaryType: SummaryTypeModelExtensions.GetSummaryType(t.Schema.Type.Name)))
            .Where(t => t.SummaryType != null && (summaryTypes == null || summaryTypes.Contains(t.SummaryType.Value)))
            .ToDictionary(t => t.Timeline, t => t.SummaryType!.Value);
    }

    /// <summary>
    /// Value equality of this record, including the nested GroupTimelineModel, is what both
    /// Distinct calls rely on.
    /// </summary>
    public record GroupModel(string Key, string SummaryType, string Name, GroupTimelineModel? Timeline);

    public record GroupTimelineModel(string Key, string Type);
}
