/*
 * Loads activity timelines for a date range. It fetches every timeline, keeps those passing the
 * optional filter, then reads per-timeline activity summaries and activity times from the report
 * database. It joins them by publish key into ActivityTimeTimeline records. The query dates become
 * real time bounds through the configured day-start shift.
 */
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using JetBrains.Annotations;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

[UsedImplicitly]
public record ActivityTimeTimeline(int OwnerId, string EnvironmentId, string SchemaName,
    DateTimeSeconds FirstActivityStartTime, DateTimeSeconds LastActivityEndTime, ActivityTime[] ActivityTimes);

public record ActivityTimeTimelineQuery(DateOnly From, DateOnly To, Func<Timeline, bool>? Filter);

[UsedImplicitly]
public class ActivityTimeTimelineReader(
    IActivityReportDatabase activityReportDatabase,
    ITimelineService timelineService,
    Shared.AppSettings.GlobalAppSettings appSettings)
{
    public async Task<ActivityTimeTimeline[]> GetAsync(ActivityTimeTimelineQuery query,
        CancellationToken cancellationToken = default)
    {
        var appSettingsSnapshot = appSettings.GetSnapshot();
        var timelines = await timelineService.GetTimelinesAsync(cancellationToken)
            .ConfigureAwait(false);
        // A null Filter keeps every timeline; ToDictionary throws if two timelines share a publish
        // key.
        var timelineByPublishKey = timelines
            .Where(t => query.Filter?.Invoke(t) ?? true)
            .ToDictionary(t => t.PublishKey);
        // Returning early skips both database queries when nothing passes the filter.
        if (!timelineByPublishKey.Any())
            return [];
        var timelinePublishKeys = timelineByPublishKey.Keys.ToArray();
        var dayStartShift = appSettingsSnapshot.GetDayStartShift();
        // Both dates are mapped with the same shift, so the range runs from the start of From to
        // the end of To.
        var from = query.From.RealDayStartTime(dayStartShift);
        var to = query.To.RealDayEndTime(dayStartShift);
        // Summaries are requested without the date range, so first and last activity times are not
        // limited to From and To.
        var activitySummaryByTimelinePublishKey = await
            activityReportDatabase.GetTimelineActivitySummaries(timelinePublishKeys, cancellationToken)
                .ToDictionaryAsync(t => t.TimelinePublishKey, cancellationToken: cancellationToken)
                .ConfigureAwait(false);
        var activitiesByTimelinePublishKey = await
            activityReportDatabase
                .GetActivityTimesAsync(timelinePublishKeys, from, to, cancellationToken)
                .ToDictionaryAsync(g => g.Key, g => g.ToArray(), cancellationToken: cancellationToken)
                .ConfigureAwait(false);
        // The summaries decide which timelines are returned: a timeline with activity times but no
        // summary is dropped, while one with a summary but no activity in range gets an empty
        // array.
        return activitySummaryByTimelinePublishKey.Select(kv => new
        {
            Timeline = timelineByPublishKey[kv.Key],
            Activities = activitiesByTimelinePublishKey.GetValueOrDefault(kv.Key) ?? [],
            Summary = kv.Value
        }).Select(x => new ActivityTimeTimeline(x.Timeline.OwnerId, x.Timeline.EnvironmentId,
            x.Timeline.Schema.Type.Name, x.Summary.FirstActivityStartTime, x.Summary.LastActivityEndTime,
            x.Activities)).ToArray();
    }
}
