using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The groups of a timeline's activities (the timeline known by its publish key) as the activity
/// reader gives them: its group lists (for tags, the tag combinations) and their groups, coloured
/// as the timeline's owner chose (hex digits, none while not chosen).
/// </summary>
public class EntityReportDatabase(ITimelineService timelineService, IActivityReader activityReader)
{
    /// <summary>
    /// The group lists with those keys (whatever the casing).
    /// </summary>
    public async Task<ReportGroupList[]> GetGroupListsAsync(string timelinePublishKey, string[] keys, CancellationToken cancellationToken)
    {
        var keySet = keys.ToHashSet(StringComparer.OrdinalIgnoreCase);
        return (await ReadAsync(timelinePublishKey, cancellationToken).ConfigureAwait(false))?.GroupLists.Values.Where(l => keySet.Contains(l.Key)).ToArray() ?? [];
    }

    public async IAsyncEnumerable<ReportGroup> GetGroupsAsync(GetGroupsQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var groups = (await ReadAsync(query.TimelinePublishKey, cancellationToken).ConfigureAwait(false))?.Groups ?? [];
        foreach (var groupId in query.GroupIds)
        {
            if (groups.TryGetValue(groupId, out var group))
            {
                yield return group with { Color = group.Color?.TrimStart('#') };
            }
        }
    }

    private async Task<ActivityReaderResult?> ReadAsync(string timelinePublishKey, CancellationToken cancellationToken)
    {
        var timeline = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault(t => t.PublishKey == timelinePublishKey);
        return timeline == null
            ? null
            : await activityReader.GetBatchAsync(new GetActivitiesQuery.General([timeline.TimelineKey], DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc),
                DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc)), cancellationToken).ConfigureAwait(false);
    }
}
