using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases.Timelines;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.TimelineEntities;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.Locking;

namespace Oblatix.CyveTor.Shared.ServerTagging;

/// <summary>
/// Writes tags into a tag timeline as tag activities (values start, end, tagCombination, notes and,
/// for tags set by someone else, editedBy), under the timeline's lock.
/// </summary>
public class TagService(ITimelineService timelineService, IActivityReportDatabase activityReportDatabase, TimelineLockService timelineLockService, GlobalAppSettings appSettings,
    IActivityReader activityReader)
{
    /// <summary>
    /// With Overwrite, the tags there are cut where the new ones lie; with Untagged, the new ones
    /// are cut where tags are.
    /// </summary>
    public async Task<TagSaveResult> SaveAsync(Timeline timeline, TagActivityToSave[] activities, TagMode tagMode, string? editedBy = null, CancellationToken cancellationToken = default)
    {
        var newTags = activities.Where(a => a.TimeInterval != null)
            .Select(a => (Start: a.TimeInterval!.Start.UtcDateTime, End: a.TimeInterval.End.UtcDateTime, Activity: a)).ToArray();
        if (newTags.Length == 0)
        {
            return new TagSaveResult(timeline);
        }

        using var timelineLock = await timelineLockService.LockAndGetTimelineForUpdateAsync(timeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false);
        return new TagSaveResult(await SaveLockedAsync(timelineLock.Timeline, newTags, tagMode, editedBy, null, cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// Saves the tag over the times in a timeline whose lock the caller holds (the timeline's
    /// report is already read, so it is not waited for): the tags there are cut where it lies, and
    /// the tag activity being edited (activityId, one of the activities read) is replaced. Gives the
    /// activities read again by the same query.
    /// </summary>
    public async Task<TagActivitySaveResult> SaveTagActivityAsync(Timeline timeline, TimelineActivitySummary? report, ActivityReaderResult readerResult, int? activityId, string tagCombination,
        string? notes, ActivityTimeInterval[] timeIntervals, string? editedBy, CancellationToken cancellationToken)
    {
        var editedEntityId = activityId != null && readerResult.Activities.TryGetValue(activityId.Value, out var edited) ? edited.EntityId : null;
        var newTags = timeIntervals.Select(i => (Start: i.Start.UtcDateTime, End: i.End.UtcDateTime, Activity: new TagActivityToSave(activityId, tagCombination, notes, i))).ToArray();
        if (newTags.Length > 0)
        {
            await SaveLockedAsync(timeline, newTags, TagMode.Overwrite, editedBy, editedEntityId, cancellationToken).ConfigureAwait(false);
        }

        return new TagActivitySaveResult(await activityReader.GetBatchAsync(readerResult.Query, cancellationToken).ConfigureAwait(false));
    }

    private async Task<Timeline> SaveLockedAsync(Timeline timeline, (DateTime Start, DateTime End, TagActivityToSave Activity)[] newTags, TagMode tagMode, string? editedBy,
        string? replacedEntityId, CancellationToken cancellationToken)
    {
        // Each moment is tagged once: a new tag is cut where an earlier one of them lies.
        var given = newTags;
        newTags = given.SelectMany((t, i) => ActivityService.Subtract((t.Start, t.End), given.Take(i).Select(n => (n.Start, n.End))).Select(p => (p.Start, p.End, t.Activity))).ToArray();
        var existing = (await activityReportDatabase.GetActivitiesAsync(timeline.PublishKey, newTags.Min(t => t.Start), newTags.Max(t => t.End), cancellationToken)
            .ConfigureAwait(false)).Where(a => a.EntityId != replacedEntityId).ToArray();
        var changes = new List<Change>();
        if (replacedEntityId != null)
        {
            changes.Add(new Change(null, replacedEntityId, ChangeAction.Delete, null));
        }

        if (tagMode == TagMode.Overwrite)
        {
            foreach (var activity in existing)
            {
                var pieces = ActivityService.Subtract((activity.StartTime, activity.EndTime), newTags.Select(t => (t.Start, t.End)));
                changes.AddRange(pieces.Length == 0
                    ? [new Change(null, activity.EntityId, ChangeAction.Delete, null)]
                    : pieces.Select((p, i) => new Change(null, i == 0 ? activity.EntityId : NewId(), ChangeAction.Set, ActivityService.WithTimes(activity, p))));
            }

            changes.AddRange(newTags.Select(t => new Change(null, NewId(), ChangeAction.Set, Values(t.Activity, (t.Start, t.End), editedBy))));
        }
        else
        {
            foreach (var tag in newTags)
            {
                changes.AddRange(ActivityService.Subtract((tag.Start, tag.End), existing.Select(a => (a.StartTime, a.EndTime)))
                    .Select(p => new Change(null, NewId(), ChangeAction.Set, Values(tag.Activity, p, editedBy))));
            }
        }

        return await timelineService.AddChangesAsync(timeline, changes.ToArray(), "Tags", appSettings.GetSnapshot().GetCurrentSystemEnvironment(), false, cancellationToken)
            .ConfigureAwait(false);
    }

    private static EntityValues Values(TagActivityToSave activity, (DateTime Start, DateTime End) time, string? editedBy)
    {
        var values = new EntityValues
        {
            ["start"] = DateTime.SpecifyKind(time.Start, DateTimeKind.Utc),
            ["end"] = DateTime.SpecifyKind(time.End, DateTimeKind.Utc),
            ["tagCombination"] = activity.TagCombination,
            ["notes"] = activity.Notes
        };
        if (editedBy != null)
        {
            values["editedBy"] = editedBy;
        }

        return values;
    }

    private static string NewId() => Guid.NewGuid().ToString("N");
}

public record TagSaveResult(Timeline UpdatedTimeline);

public record TagActivitySaveResult(ActivityReaderResult ActivitiesAfterUpdate);
