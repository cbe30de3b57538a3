/*
 * Reads the activities of the given timelines in one batch and keeps those the filter matches.
 * When asked, it also keeps only those overlapping no tag of the same owner. It then orders them
 * by start or end time and yields them, putting a date item before each run of activities that end
 * on the same day. Nothing is yielded until the whole range and any tag lookup have been read.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Shared.Searching;

/// <summary>
/// The activities of timelines in From..To (clock times of the server's time zone) that match a
/// filter, in the order asked for, each day (beginning at the day start shift, an activity's
/// day being that of its end) announced before its activities.
/// </summary>
public record ActivitySearcherQuery(string[] TimelineKeys, DateTime From, DateTime To, string? Filter, EnumerateActivitiesOrder Order, bool OnlyUntagged);

/// <summary>
/// Items of the search stream: either a day marker or one matched activity.
/// </summary>
public abstract record ActivitySearchProgress
{
    public record DateActivitySearchProgress(DateOnly Date) : ActivitySearchProgress;

    public record MatchedActivityActivitySearchProgress(ActivityReportActivity Activity) : ActivitySearchProgress;
}

public class ActivitySearcher(IActivityReader activityReader, ITimelineService timelineService, GlobalAppSettings appSettings)
{
    public async IAsyncEnumerable<ActivitySearchProgress> SearchWithProgressAsync(ActivitySearcherQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var matcher = QueryToActivityMatcher.Create(query.Filter);
        var read = await activityReader.GetBatchAsync(new GetActivitiesQuery.General(query.TimelineKeys, query.From, query.To), cancellationToken).ConfigureAwait(false);
        // The filter runs before the tag check, so tag timelines are looked up only for the owners
        // of matching activities.
        var activities = read.Activities.Values.Where(matcher.IsMatch).ToArray();
        if (query.OnlyUntagged)
        {
            var owners = activities.Select(a => a.Timeline.OwnerId).ToHashSet();
            var tagTimelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
                .Where(t => owners.Contains(t.OwnerId) && t.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name).Select(t => t.TimelineKey).ToArray();
            var tags = (await activityReader.GetBatchAsync(new GetActivitiesQuery.General(tagTimelineKeys, query.From, query.To), cancellationToken).ConfigureAwait(false)).Activities.Values;
            // An activity counts as tagged when any tag activity of the same owner overlaps it
            // under strict inequalities. One that only touches a tag stays untagged: for example,
            // an activity ending at 10:00 next to a tag starting at 10:00. Every kept activity is
            // checked against every tag.
            activities = activities.Where(a => !tags.Any(t => t.Timeline.OwnerId == a.Timeline.OwnerId && t.StartTime < a.EndTime && a.StartTime < t.EndTime)).ToArray();
        }

        Func<ActivityReportActivity, DateTimeOffset> field = query.Order.Field == EnumerateActivitiesOrderField.StartTime ? a => a.StartTime : a => a.EndTime;
        var ordered = query.Order.Direction == EnumerateActivitiesOrderDirection.Descending ? activities.OrderByDescending(field) : activities.OrderBy(field);
        var dayStartShift = appSettings.GetSnapshot().GetDayStartShift();
        DateOnly? date = null;
        foreach (var activity in ordered)
        {
            var activityDate = activity.EndTime.AsEndDateOnly(dayStartShift);
            // A marker is yielded whenever the end day differs from that of the activity before. A
            // date is therefore announced once for each run of consecutive activities ending on
            // it.
            if (activityDate != date)
            {
                date = activityDate;
                yield return new ActivitySearchProgress.DateActivitySearchProgress(activityDate);
            }

            yield return new ActivitySearchProgress.MatchedActivityActivitySearchProgress(activity);
        }
    }
}
