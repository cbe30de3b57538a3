using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;

/// <summary>
/// The end of the last activity on the query's timelines by owner (GroupBy Team or Day alike: the
/// group is the owner's user id), as the clock of the server's time zone shows it.
/// </summary>
public record GetLastActiveTimeQuery(GroupByUnit GroupBy, CommonReportQuery Query);

public record GetLastActiveTimeGroup(string GroupId, DateTime? LastActiveTime);

public class LastActiveTimeReport(IActivityReportDatabase activityReportDatabase, GlobalAppSettings appSettings)
{
    public async Task<GetLastActiveTimeGroup[]> GetAsync(GetLastActiveTimeQuery query, CancellationToken cancellationToken)
    {
        var timeZone = appSettings.GetSnapshot().GetTimeZoneInfoOrLocal();
        var ownerByPublishKey = query.Query.Timelines.ToDictionary(t => t.PublishKey, t => t.OwnerId);
        var summaries = await activityReportDatabase.GetTimelineActivitySummaries(query.Query.GetTimelinePublishKeys(), cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        return summaries.GroupBy(s => ownerByPublishKey[s.TimelinePublishKey])
            .Select(g => new GetLastActiveTimeGroup(g.Key.ToString(),
                timeZone.ToClock(g.Max(s => s.LastActivityEndTime.DateTime))))
            .ToArray();
    }
}
