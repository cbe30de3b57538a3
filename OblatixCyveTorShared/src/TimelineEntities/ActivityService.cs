/*
 * Takes activity time out of a timeline by writing change-log entries. The interval overload turns
 * the cuts into UTC, reads the activities in their span and subtracts the cuts with Subtract,
 * using WithTimes for each piece left. The id overload deletes matching activities. Both end in
 * AddChangesAsync, which appends the changes and reads them back.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace Oblatix.CyveTor.Shared.TimelineEntities;

/// <summary>
/// Changes the activities of a timeline; the caller holds the timeline's lock and passes the
/// timeline read under it.
/// </summary>
public class ActivityService(ITimelineService timelineService, IActivityReportDatabase activityReportDatabase, GlobalAppSettings appSettings)
{
    /// <summary>
    /// Cuts the times (clock times of the server's time zone) out of the activities: an activity
    /// within them is deleted, one that overlaps them keeps what lies outside. Gives the timeline
    /// after the changes, and the changes stored.
    /// </summary>
    public async Task<(Timeline, Change[])> DeleteActivitiesAsync(Timeline timeline, Interval<DateTimeSeconds>[] intervals, CancellationToken cancellationToken)
    {
        // The cuts are clock times of the configured time zone, or of the local zone when none is
        // set.
        var timeZone = appSettings.GetSnapshot().GetTimeZoneInfoOrLocal();
        // Intervals that are empty or reversed after the conversion are dropped, so Subtract only
        // sees cuts whose Start is before End.
        var cuts = intervals.Select(i => (Start: timeZone.ToUtc(i.Start.DateTime), End: timeZone.ToUtc(i.End.DateTime))).Where(i => i.Start < i.End).ToArray();
        if (cuts.Length == 0)
        {
            return (timeline, []);
        }

        var changes = new List<Change>();
        foreach (var activity in await activityReportDatabase.GetActivitiesAsync(timeline.PublishKey, cuts.Min(c => c.Start), cuts.Max(c => c.End), cancellationToken).ConfigureAwait(false))
        {
            var pieces = Subtract((activity.StartTime, activity.EndTime), cuts);
            // An activity that no cut reaches comes back as one piece equal to itself and needs no
            // change.
            if (pieces.Length == 1 && pieces[0] == (activity.StartTime, activity.EndTime))
            {
                continue;
            }

            // No piece left means a delete. Otherwise the first piece keeps the entity id and each
            // further piece gets a fresh one. For example, 9:00-12:00 cut at 10:00-11:00 keeps
            // 9:00-10:00 under the old id and gives 11:00-12:00 a new id.
            changes.AddRange(pieces.Length == 0
                ? [new Change(null, activity.EntityId, ChangeAction.Delete, null)]
                : pieces.Select((p, i) => new Change(null, i == 0 ? activity.EntityId : Guid.NewGuid().ToString("N"), ChangeAction.Set, WithTimes(activity, p))));
        }

        return await AddChangesAsync(timeline, changes.ToArray(), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes the activities with those ids (see ReportActivityReader.GetId).
    /// </summary>
    public async Task<(Timeline, Change[])> DeleteActivitiesAsync(Timeline timeline, int[] activityIds, CancellationToken cancellationToken = default)
    {
        var ids = activityIds.ToHashSet();
        // Reads the activities over the whole DateTime range, then keeps those whose entity id
        // maps to a given id.
        var activities = await activityReportDatabase.GetActivitiesAsync(timeline.PublishKey, DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc),
            DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc), cancellationToken).ConfigureAwait(false);
        return await AddChangesAsync(timeline, activities.Where(a => ids.Contains(ReportActivityReader.GetId(a.EntityId))).Select(a => new Change(null, a.EntityId, ChangeAction.Delete, null)).ToArray(),
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// What is left of an interval when the cuts are taken out of it.
    /// </summary>
    internal static (DateTime Start, DateTime End)[] Subtract((DateTime Start, DateTime End) interval, IEnumerable<(DateTime Start, DateTime End)> cuts)
    {
        var pieces = new List<(DateTime Start, DateTime End)> { interval };
        foreach (var cut in cuts)
        {
            // Splits each piece into the part before the cut and the part after it, then filters
            // out parts that are empty or reversed. With piece 9-12: cut 10-11 gives 9-10 and
            // 11-12; cut 8-13 gives 9-8 and 13-12, both dropped; cut 13-14 leaves 9-12.
            pieces = pieces.SelectMany(p => new[] { (p.Start, cut.Start < p.End ? cut.Start : p.End), (cut.End > p.Start ? cut.End : p.Start, p.End) })
                .Where(p => p.Item1 < p.Item2)
                .ToList();
        }

        return pieces.ToArray();
    }

    internal static Databases.Timelines.EntityValues WithTimes(StoredActivity activity, (DateTime Start, DateTime End) time)
    {
        var values = new Databases.Timelines.EntityValues();
        foreach (var (name, value) in activity.Values)
        {
            values[name] = value;
        }

        // After every stored value is copied, start and end are overwritten with the piece's
        // times, marked as UTC.
        values["start"] = DateTime.SpecifyKind(time.Start, DateTimeKind.Utc);
        values["end"] = DateTime.SpecifyKind(time.End, DateTimeKind.Utc);
        return values;
    }

    private async Task<(Timeline, Change[])> AddChangesAsync(Timeline timeline, Change[] changes, CancellationToken cancellationToken)
    {
        if (changes.Length == 0)
        {
            return (timeline, []);
        }

        // The recorded reason is always "Delete", and the source is not re-enabled.
        var updated = await timelineService.AddChangesAsync(timeline, changes, "Delete", appSettings.GetSnapshot().GetCurrentSystemEnvironment(), false, cancellationToken).ConfigureAwait(false);
        // Reads back as many changes as were added, starting after the last change id of the
        // timeline passed in, so the caller gets them with their change ids.
        var stored = await timelineService.GetNewPublicChangesAsync(timeline.TimelineKey, timeline.LastChangeId, changes.Length, cancellationToken).ConfigureAwait(false);
        return (updated, stored.Changes);
    }

}
