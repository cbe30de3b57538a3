/*
 * Turns the raw activities of the chosen timelines into contiguous blocks of concurrently running
 * activities for the MCP tools. ReadAsync picks the timelines through the groups handler, then
 * reads the activities and clips them to the range. It sweeps their start and end points into
 * blocks and, when asked, attaches screenshot files to the block whose span holds them. Last, it
 * applies the caller's OData filter against an EDM model that the static constructor builds once.
 * WithOffsets rewrites bare local times in that filter so they compare against the blocks'
 * DateTimeOffset values.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Oblatix.CyveTor.Server.Mcp.Tools.GetGroups;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetScreenshots;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities;

/// <summary>
/// Reads the activities of the visible timelines in a time range and cuts them into blocks: each
/// block is a span in which the same activities run (at most one block per change of activities).
/// </summary>
public class CombinedActivitiesReader(
    TimelineServiceHelper timelineServiceHelper,
    IActivityReader activityReader,
    IUserAccessor userAccessor,
    IMcpScreenshotDeviceReader deviceReader,
    ScreenshotCaptureFileService captureFileService)
{
    /// <summary>
    /// Both are built once in the static constructor, and every filter is parsed against them.
    /// </summary>
    private static readonly IEdmModel EdmModel;
    private static readonly IEdmEntitySet EntitySet;

    static CombinedActivitiesReader()
    {
        // EnableLowerCamelCase makes filters name properties such as startTime rather than
        // StartTime. Activities and screenshots are complex types nested in the block entity,
        // which is keyed by Id.
        var builder = new ODataConventionModelBuilder().EnableLowerCamelCase();
        builder.ComplexType<ActivityModel>();
        builder.ComplexType<ScreenshotModel>();
        builder.EntitySet<BlockModel>("CombinedActivities").EntityType.HasKey(x => x.Id);
        EdmModel = builder.GetEdmModel();
        EntitySet = EdmModel.EntityContainer.FindEntitySet("CombinedActivities").MustNotBeNull();
    }

    /// <summary>
    /// The blocks from From to To (clock times of the server's time zone) that match the filter, in
    /// time order; the screenshots of each block when asked, with the environment of each.
    /// </summary>
    public async Task<(BlockModel[] Blocks, Dictionary<ScreenshotModel, string> ScreenshotEnvironments)> ReadAsync(DateTimeOffset from, DateTimeOffset to,
        SummaryTypeModel[]? summaryTypes, string[]? timelineKeys, string[]? groupKeys, string? filter, int? userId, bool withScreenshots, TimeZoneInfo timeZone,
        CancellationToken cancellationToken)
    {
        // Without a user id the filter scope is the current user; with one, the filter selects
        // just that user.
        var userFilter = userId == null ? new UserFilter(UserFilterScopeModel.CurrentUser, null) : new UserFilter(UserFilterScopeModel.SelectedUsers, [userId.Value]);
        var timelines = await GetGroupsForMcpRequestHandler.GetTimelinesAsync(timelineServiceHelper, userAccessor, userFilter, summaryTypes, timelineKeys, cancellationToken)
            .ConfigureAwait(false);
        // Maps each chosen timeline key to its summary type. The keys become the list to query,
        // and the values fill each activity's group summary type.
        var summaryTypeByKey = timelines.ToDictionary(t => t.Key.TimelineKey, t => t.Value);
        // Activities are clipped to the range, so one running 08:00–10:00 in a 09:00–17:00 request
        // counts from 09:00. The Start < End check drops activities left with no length, and the
        // sweep below needs the sort by start.
        var activities = await activityReader.GetAsync(new GetActivitiesQuery.General(summaryTypeByKey.Keys.ToArray(), from.DateTime, to.DateTime), cancellationToken)
            .Where(a => groupKeys == null || groupKeys.Contains(a.GroupListId.ToString()))
            .Select(a => (Start: a.StartTime < from ? from : a.StartTime, End: a.EndTime > to ? to : a.EndTime, Activity: new ActivityModel(a.Name ?? "",
                a.Values.Value<string>("notes"), a.Values.Value<string>("virtualDesktop"), a.Values.Value<string>("workplace"), a.Values.Value<string>("remoteClientAddress"),
                a.Values.Value<string>("gitRepository"), a.Values.Value<string>("gitBranch"),
                new ActivityTimelineModel(a.Timeline.TimelineKey, a.Timeline.Schema.Type.Name, a.Timeline.EnvironmentId),
                new ActivityGroupModel(a.GroupListId.ToString()!, a.Name ?? "", summaryTypeByKey[a.Timeline.TimelineKey].ToString()))))
            .Where(a => a.Start < a.End)
            .OrderBy(a => a.Start)
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);

        var blocks = new List<BlockModel>();
        // Every distinct start or end is a boundary, and between two neighbouring boundaries the
        // set of running activities cannot change. Example: A 09:00–11:00 and B 10:00–12:00 give
        // points 09, 10, 11, 12 and blocks 09–10 {A}, 10–11 {A, B} and 11–12 {B}.
        var points = activities.SelectMany(a => new[] { a.Start, a.End }).Distinct().Order().ToArray();
        var active = new List<(DateTimeOffset Start, DateTimeOffset End, ActivityModel Activity)>();
        var next = 0;
        for (var i = 0; i + 1 < points.Length; i++)
        {
            // Because activities are sorted by start, advancing next adds each activity that has
            // begun by this boundary exactly once.
            while (next < activities.Length && activities[next].Start <= points[i])
            {
                active.Add(activities[next++]);
            }

            // Drops activities that ended at or before the boundary. Ends are exclusive, so an
            // activity ending at 10:00 is not in the block starting at 10:00.
            active.RemoveAll(a => a.End <= points[i]);
            // A span with no running activity yields no block. Ids count the blocks kept here,
            // before the OData filter, so filtered results can skip ids.
            if (active.Count > 0)
            {
                blocks.Add(new BlockModel(blocks.Count + 1, points[i], points[i + 1], active.Select(a => a.Activity).ToList(), []));
            }
        }

        var screenshotEnvironments = new Dictionary<ScreenshotModel, string>();
        if (withScreenshots)
        {
            // Screenshots are read once per distinct owner and environment of the chosen
            // timelines, and a pair without a capture device contributes nothing.
            foreach (var (ownerId, environmentId) in timelines.Keys.Select(t => (t.OwnerId, t.EnvironmentId)).Distinct())
            {
                var device = await deviceReader.GetDeviceCaptureDirectoryAsync(ownerId, environmentId, cancellationToken).ConfigureAwait(false);
                var files = device == null
                    ? null
                    : await captureFileService.GetScreenshotsInRangeAsync(device.UserId, device.StorageId, from.DateTime, to.DateTime, CaptureFileOrder.DateAsc, cancellationToken)
                        .ConfigureAwait(false);
                foreach (var file in files ?? [])
                {
                    var screenshot = ScreenshotModel.Create(file);
                    // TryAdd keeps the first environment for a screenshot already seen. Each
                    // screenshot placed in a block is therefore in the dictionary, and the
                    // combined-activities handler looks them up there.
                    screenshotEnvironments.TryAdd(screenshot, environmentId);
                    // A screenshot goes to the block whose half-open span holds its time. One
                    // taken in a gap between blocks stays in the dictionary but in no block.
                    blocks.FirstOrDefault(b => b.StartTime <= file.Time && file.Time < b.EndTime)?.Screenshots.Add(screenshot);
                }
            }
        }

        // The filter runs after screenshots are attached, so a filter on a block's screenshots can
        // see them.
        return (blocks.ApplyODataFilter(WithOffsets(filter, timeZone), EdmModel, EntitySet).ToArray(), screenshotEnvironments);
    }

    /// <summary>
    /// The filter with its local times ('2025-11-27T12:00:00', quoted or not) given the offset of the
    /// time zone, as OData compares DateTimeOffset values.
    /// </summary>
    private static string? WithOffsets(string? filter, TimeZoneInfo timeZone) => filter == null
        ? null
        : Regex.Replace(filter, @"'(\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d)'|(?<![\d'])(\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d)(?![\d.:Z+-])", m =>
        {
            // Group 1 is the quoted form and group 2 the bare one. The lookarounds skip times that
            // sit inside longer digit runs or that already carry fractions, Z or an offset.
            var clockTime = DateTime.ParseExact(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            // Uses the zone's offset at that clock time, so daylight saving applies. For example,
            // a 12:00:00 time in a zone at +01:00 becomes 12:00:00+01:00, with the quotes removed.
            return new DateTimeOffset(clockTime, timeZone.GetUtcOffset(clockTime)).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        });

    /// <summary>
    /// Id counts from 1 in time order. Screenshots starts empty and is filled only when screenshots
    /// are requested.
    /// </summary>
    public record BlockModel(int Id, DateTimeOffset StartTime, DateTimeOffset EndTime, List<ActivityModel> Activities, List<ScreenshotModel> Screenshots);

    public record ActivityModel(string Name, string? Notes, string? VirtualDesktop, string? Workplace, string? RemoteClientAddress, string? GitRepository, string? GitBranch,
        ActivityTimelineModel Timeline, ActivityGroupModel Group);

    public record ActivityTimelineModel(string Key, string Type, string EnvironmentId);

    public record ActivityGroupModel(string Key, string Name, string SummaryType);
}
