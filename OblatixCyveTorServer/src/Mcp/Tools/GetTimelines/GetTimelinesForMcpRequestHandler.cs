/*
 * Answers the timelines tool request. It checks fields, then loads the timelines in the user
 * filter, their activity summaries, every known environment and the timelines' owners, and builds
 * one TimelineModel per timeline. The models are filtered with TimelineModel's OData model and
 * sorted by key. Environments and owners then move to two side tables that each timeline row
 * points to by number. UserFields is public so the environments handler accepts the same owner
 * fields.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetTimelines;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTimelines;

/// <summary>
/// Lists the timelines in the user filter that the current user may see, with the span of their
/// activities, their devices and owners as refs into tables of their own.
/// </summary>
public class GetTimelinesForMcpRequestHandler(
    ILogger<GetTimelinesForMcpRequestHandler> logger,
    TimelineServiceHelper timelineServiceHelper,
    TimelineEnvironmentDatabase timelineEnvironmentDatabase,
    IActivityReportDatabase activityReportDatabase,
    IUserDatabase userDatabase,
    IUserAccessor userAccessor,
    GlobalAppSettings appSettings)
    : IRequestHandler<GetTimelinesForMcpRequest, GetTimelinesForMcpResponse>
{
    /// <summary>
    /// Only these are timeline columns; environmentRef and ownerRef are appended when their side
    /// tables are included.
    /// </summary>
    private static readonly string[] TimelineFields = ["key", "type", "lastUpdatedUtcTime", "firstActivityStartTime", "lastActivityEndTime"];

    /// <summary>
    /// The owner fields, those of the users table.
    /// </summary>
    public static readonly string[] UserFields = UserTable.FieldSelectors.Keys.Where(k => k != "ref").Select(k => "user/" + k).ToArray();

    /// <summary>
    /// The two ref keys are absent from TimelineFields, so they can appear only through the
    /// includeEnvironments and includeUsers columns.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<Row, object?>> FieldSelectors = new Dictionary<string, Func<Row, object?>>(StringComparer.OrdinalIgnoreCase)
    {
        ["key"] = r => r.Timeline.Key,
        ["type"] = r => r.Timeline.Type,
        ["lastUpdatedUtcTime"] = r => r.Timeline.LastUpdatedUtcTime,
        ["firstActivityStartTime"] = r => r.Timeline.FirstActivityStartTime,
        ["lastActivityEndTime"] = r => r.Timeline.LastActivityEndTime,
        ["environmentRef"] = r => r.EnvironmentRef,
        ["ownerRef"] = r => r.OwnerRef,
    };

    public async Task<GetTimelinesForMcpResponse> Handle(GetTimelinesForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Environment fields are accepted with a prefix, so "name" is requested as
            // "environment/name".
            var environmentFields = EnvironmentModel.Fields.Select(f => "environment/" + f).ToArray();
            string[] allFields = [..TimelineFields, ..environmentFields, ..UserFields];
            McpRequestChecks.CheckFields(request.Fields, allFields);

            var fields = request.Fields.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var snapshot = appSettings.GetSnapshot();
            var timeZone = snapshot.GetTimeZoneInfoOrLocal();
            var serverEnvironmentId = snapshot.GetCurrentSystemEnvironment().EnvironmentId;
            var timelines = await timelineServiceHelper.GetTimelinesInUserFilterAsync(request.UserFilter, userAccessor, cancellationToken).ConfigureAwait(false);
            // Summaries are keyed by publish key. A timeline without activities has no entry, so
            // both of its activity times are null.
            var summaries = (await activityReportDatabase.GetTimelineActivitySummaries(timelines.Select(t => t.PublishKey).ToArray(), cancellationToken)
                .ToArrayAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(s => s.TimelinePublishKey);
            // A timeline whose environment id is missing here gets an EnvironmentModel with null
            // name, application and operating system.
            var environments = (await timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(e => e.Environment.EnvironmentId);
            // Owners are fetched in one call for the distinct owner ids; an owner not returned
            // leaves Owner null.
            var owners = (await userDatabase.GetUsersAsync(cancellationToken, timelines.Select(t => t.OwnerId).Distinct().ToArray()).ConfigureAwait(false))
                .ToDictionary(u => u.UserId, UserModel.Create);

            // UpdatedUtcTime is marked UTC so the DateTimeOffset has a zero offset. When
            // TryGetValue fails, summary is null, so the second time is null as well. The
            // environment's owner is passed as null because this tool shows owners only per
            // timeline.
            var models = timelines.Select(t => new TimelineModel(t.TimelineKey, t.Schema.Type.Name, new DateTimeOffset(DateTime.SpecifyKind(t.UpdatedUtcTime, DateTimeKind.Utc)),
                    summaries.TryGetValue(t.PublishKey, out var summary) ? ToClockTime(summary.FirstActivityStartTime, timeZone) : null,
                    summary != null ? ToClockTime(summary.LastActivityEndTime, timeZone) : null,
                    EnvironmentModel.Create(t.EnvironmentId, environments.GetValueOrDefault(t.EnvironmentId), serverEnvironmentId, null),
                    owners.GetValueOrDefault(t.OwnerId)))
                .ApplyODataFilter(request.Filter, TimelineModel.EdmModel, TimelineModel.EntitySet)
                .OrderBy(t => t.Key, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            var includeEnvironments = environmentFields.Any(fields.Contains);
            var includeUsers = UserTable.ContainsAnyUserFields(fields);
            var environmentRows = new TableRows<EnvironmentModel>();
            var userRows = new TableRows<UserTable.Row>();
            // Every model has an environment, so its ref is set whenever environments are
            // included; an owner ref is set only for a known owner.
            var rows = models.Select(t => new Row(t,
                includeEnvironments ? environmentRows.GetOrAdd(t.Environment).Value : null,
                includeUsers && t.Owner != null ? userRows.GetOrAdd(UserTable.Row.Create(t.Owner)).Value : null)).ToArray();

            var columns = TimelineFields.Where(fields.Contains).Concat(includeEnvironments ? ["environmentRef"] : []).Concat(includeUsers ? ["ownerRef"] : []).ToArray();
            var environmentColumns = EnvironmentModel.Fields.Where(f => fields.Contains("environment/" + f)).ToArray();
            // The environment table gets a leading ref column through RefSelectors, while the user
            // table's fields come from UserTable.
            return new GetTimelinesForMcpResponse(
                rows.Length == 0 ? "No timelines found." : null,
                McpTableFactory.Create(rows, columns, FieldSelectors, false),
                includeEnvironments ? McpTableFactory.CreateIfNotEmpty(environmentRows.Rows(), ["ref", ..environmentColumns], RefSelectors(EnvironmentModel.FieldSelectors), false) : null,
                includeUsers ? McpTableFactory.CreateIfNotEmpty(userRows.Rows(), UserTable.GetFields(fields).ToArray(), UserTable.FieldSelectors, false) : null);
        }
        catch (Exception e)
        {
            // The exception message becomes the response's note.
            logger.LogError(e, "Error getting timelines");
            return new GetTimelinesForMcpResponse(e.Message);
        }
    }

    /// <summary>
    /// The selectors of a ref table: its ref and the row's own columns.
    /// </summary>
    private static IReadOnlyDictionary<string, Func<RefRow<T>, object?>> RefSelectors<T>(IReadOnlyDictionary<string, Func<T, object?>> selectors) =>
        selectors.Select(s => KeyValuePair.Create(s.Key, (Func<RefRow<T>, object?>) (r => s.Value(r.Data))))
            .Append(KeyValuePair.Create("ref", (Func<RefRow<T>, object?>) (r => r.Ref)))
            .ToDictionary(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The result is the clock time in the given zone, to the second, with no offset and no
    /// fraction.
    /// </summary>
    private static string ToClockTime(DateTime utcTime, TimeZoneInfo timeZone) =>
        timeZone.ToClock(utcTime).ToString("yyyy-MM-dd'T'HH:mm:ss");

    /// <summary>
    /// A table row: the model plus its refs into the environment and user tables, null when that
    /// table is not included.
    /// </summary>
    private record Row(TimelineModel Timeline, int? EnvironmentRef, int? OwnerRef);
}
