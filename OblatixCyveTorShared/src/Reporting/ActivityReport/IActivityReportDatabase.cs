using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The activities of the timelines (entities of their change logs with a start and an end), as the
/// reports read them.
/// </summary>
public interface IActivityReportDatabase
{
    IAsyncEnumerable<TimelineActivitySummary> GetTimelineActivitySummaries(string[] timelinePublishKeys, CancellationToken cancellationToken);

    /// <summary>
    /// The timeline's report: the span of its activities, none while it has none.
    /// </summary>
    Task<TimelineActivitySummary?> GetReportAsync(string timelinePublishKey, CancellationToken cancellationToken) =>
        GetTimelineActivitySummaries([timelinePublishKey], cancellationToken).FirstOrDefaultAsync(cancellationToken).AsTask();

    /// <summary>
    /// The activities that overlap from..to, by the publish key of their timeline.
    /// </summary>
    IAsyncEnumerable<IGrouping<string, ActivityTime>> GetActivityTimesAsync(string[] timelinePublishKeys, DateTime from, DateTime to, CancellationToken cancellationToken);

    /// <summary>
    /// The values of the timeline's activities, the one that ended last first.
    /// </summary>
    Task<JObject[]> GetActivityValuesAsync(string timelinePublishKey, CancellationToken cancellationToken);

    /// <summary>
    /// The activities of the timeline that overlap from..to, the earliest first.
    /// </summary>
    Task<StoredActivity[]> GetActivitiesAsync(string timelinePublishKey, DateTime from, DateTime to, CancellationToken cancellationToken);

    /// <summary>
    /// The common groups of the type with those keys (whatever their casing).
    /// </summary>
    async Task<ActivityReportCommonGroup[]> GetCommonGroupsAsync(ReportGroupType groupType, string[] keys, CancellationToken cancellationToken) =>
        (await GetCommonGroupsAsync(keys.Select(ActivityReportCommonGroup.GetCommonId), cancellationToken).ConfigureAwait(false))
        .Select(g => ActivityReportCommonGroup.Create(groupType, g.Name)).ToArray();

    /// <summary>
    /// The application groups (an activity's value "name") with those common ids.
    /// </summary>
    Task<ActivityReportCommonGroup[]> GetCommonGroupsAsync(IEnumerable<int> commonIds, CancellationToken cancellationToken);

    Task SaveChangesAsync(string timelinePublishKey, IEnumerable<Change> changes, CancellationToken cancellationToken);

    Task DeleteTimelineAsync(string timelinePublishKey, CancellationToken cancellationToken);
}
