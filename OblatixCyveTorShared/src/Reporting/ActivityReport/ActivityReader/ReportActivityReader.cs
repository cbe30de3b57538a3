/*
 * Builds one ActivityReaderResult for a query by visiting each requested timeline in turn. Unknown
 * timelines are skipped, a general query reads a timeline with a registered outside source from
 * that source, and all other reads come from the activity store. Query times are converted to UTC
 * for the store, and stored times are converted back to the server's time zone. Activities, group
 * lists and groups are all keyed by GetId hashes, so equal text always gets the same id and
 * repeats fold into one entry.
 */
using System.Runtime.CompilerServices;
using Autofac.Features.Indexed;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ExternalSources;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;

/// <summary>
/// Reads activities from the activity store. A tag activity's groups are its tags, another's its
/// name, coloured as the timeline's owner chose. Ids are numbers made from an activity's entity id
/// and a group's key, the same at every read. A timeline of an outside source (Timeline.Source with
/// an IExternalSourceActivityReader keyed by it) is read from that source.
/// </summary>
public class ReportActivityReader(ITimelineService timelineService, IActivityReportDatabase activityReportDatabase, GlobalAppSettings appSettings, TagColorDatabase tagColorDatabase,
    IIndex<string, IExternalSourceActivityReader> externalSourceReaders)
    : IActivityReader
{
    /// <summary>
    /// The whole batch is read first and then yielded in the order of the result dictionary;
    /// nothing streams from the store.
    /// </summary>
    public async IAsyncEnumerable<ActivityReportActivity> GetAsync(GetActivitiesQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var activity in (await GetBatchAsync(query, cancellationToken).ConfigureAwait(false)).Activities.Values)
        {
            yield return activity;
        }
    }

    public async Task<ActivityReaderResult> GetBatchAsync(GetActivitiesQuery query, CancellationToken cancellationToken)
    {
        // The time zone is read once and used for every timeline in the query.
        var timeZone = appSettings.GetSnapshot().GetTimeZoneInfoOrLocal();
        // A general query turns its range into UTC; an id query reads its one timeline over all
        // time and filters by id afterwards.
        var (timelineKeys, from, to, activityIds) = query switch
        {
            GetActivitiesQuery.General general => (general.TimelineKeys, timeZone.ToUtc(general.From), timeZone.ToUtc(general.To), (int[]?)null),
            GetActivitiesQuery.ByActivityId byActivityId => ([byActivityId.TimelineKey], DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc), DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc), byActivityId.ActivityIds),
            _ => throw new ArgumentOutOfRangeException(nameof(query))
        };

        // One result is shared by all timelines; a later activity with the same hashed id replaces
        // an earlier one.
        var result = new ActivityReaderResult(query, new Dictionary<int, ActivityReportActivity>(), new Dictionary<int, ReportGroupList>(), new Dictionary<int, ReportGroup>());
        foreach (var timelineKey in timelineKeys)
        {
            var timeline = await timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            // A key with no timeline is skipped, not treated as an error.
            if (timeline == null)
            {
                continue;
            }

            // Outside sources are used only for general queries; an id query on such a timeline
            // falls through to the store.
            if (timeline.Source != null && query is GetActivitiesQuery.General && externalSourceReaders.TryGetValue(timeline.Source, out var externalSourceReader))
            {
                // The outside reader is given clock times of the server zone, so the UTC bounds
                // are shifted back through ToZone.
                var externalActivities = await externalSourceReader.GetActivitiesAsync(timeline, ToZone(from, timeZone).DateTime, ToZone(to, timeZone).DateTime, cancellationToken).ConfigureAwait(false);
                externalActivities.Each(a => AddExternal(result, timeline, a, timeZone));
                continue;
            }

            // Tag colours are the timeline owner's, looked up by the lower-cased key.
            var colors = await tagColorDatabase.GetAsync(timeline.OwnerId, cancellationToken).ConfigureAwait(false);
            foreach (var stored in await activityReportDatabase.GetActivitiesAsync(timeline.PublishKey, from, to, cancellationToken).ConfigureAwait(false))
            {
                // The activity id is the hash of the entity id, so an id query must pass these
                // hashed ids.
                var activityId = GetId(stored.EntityId);
                if (activityIds != null && !activityIds.Contains(activityId))
                {
                    continue;
                }

                // An activity with a tagCombination gets one group per tag; any other gets a
                // single group from its name, or from an empty string when the name is missing.
                var tagCombination = stored.Values.Value<string>("tagCombination");
                var groups = (tagCombination != null ? tagCombination.GetAllSingleTagsInSingleCasingFromTagCombination() : [stored.Values.Value<string>("name") ?? ""])
                    .Select(key => new ReportGroup(GetId(key.ToLowerInvariant()), key, colors.GetValueOrDefault(key.ToLowerInvariant()))).ToArray();
                // TryAdd keeps the first group seen for an id, so Work followed by work keeps the
                // casing Work, since both hash to the same lower-cased key.
                groups.Each(g => result.Groups.TryAdd(g.GroupId, g));
                // The keys are joined in order, e.g. Work and Billable give "Work, Billable"; the
                // list id hashes that text in lower case, so a different order gives a different
                // list.
                var groupListKey = string.Join(", ", groups.Select(g => g.Key));
                var groupList = new ReportGroupList(GetId(groupListKey.ToLowerInvariant()), groupListKey, groups.Select(g => g.GroupId).ToArray());
                result.GroupLists.TryAdd(groupList.GroupListId, groupList);
                // The first group is the activity's main group, and Name is the joined group list
                // key.
                result.Activities[activityId] = new ActivityReportActivity
                {
                    ActivityId = activityId,
                    EntityId = stored.EntityId,
                    Timeline = timeline,
                    StartTime = ToZone(stored.StartTime, timeZone),
                    EndTime = ToZone(stored.EndTime, timeZone),
                    GroupId = groups[0].GroupId,
                    GroupListId = groupList.GroupListId,
                    Name = groupListKey,
                    Values = stored.Values
                };
            }
        }

        return result;
    }

    /// <summary>
    /// An outside activity gets one group, and its group list reuses the group's id and key; the
    /// ids hash the source's group id and activity id.
    /// </summary>
    private static void AddExternal(ActivityReaderResult result, Timeline timeline, ExternalSourceActivity activity, TimeZoneInfo timeZone)
    {
        var group = new ReportGroup(GetId(activity.Group.GroupId), activity.Group.Name, activity.Group.Color);
        result.Groups.TryAdd(group.GroupId, group);
        var groupList = new ReportGroupList(group.GroupId, group.Key, [group.GroupId]);
        result.GroupLists.TryAdd(groupList.GroupListId, groupList);
        var activityId = GetId(activity.Id);
        // Outside times are already clock times of the zone, so each one only gets the zone's
        // offset at that time; Values holds just the name and notes.
        result.Activities[activityId] = new ActivityReportActivity
        {
            ActivityId = activityId,
            EntityId = activity.Id,
            Timeline = timeline,
            StartTime = new DateTimeOffset(activity.From, timeZone.GetUtcOffset(activity.From)),
            EndTime = new DateTimeOffset(activity.To, timeZone.GetUtcOffset(activity.To)),
            GroupId = group.GroupId,
            GroupListId = groupList.GroupListId,
            Name = activity.Name,
            Values = new JObject { ["name"] = activity.Name, ["notes"] = activity.Notes }
        };
    }

    /// <summary>
    /// A number (FNV-1a, 31 bits) that stands for the text.
    /// </summary>
    public static int GetId(string text)
    {
        // The FNV-1a offset basis as a uint, so the multiply below wraps modulo 2^32 in an
        // unchecked context.
        var hash = 2166136261;
        foreach (var c in text)
        {
            hash = (hash ^ c) * 16777619;
        }

        // Clearing the top bit keeps every id from 0 to 2147483647, never negative.
        return (int)(hash & 0x7FFFFFFF);
    }

    /// <summary>
    /// The time is taken as UTC whatever its Kind and shifted into the zone, e.g. 07:00 UTC in a
    /// +02:00 zone gives 09:00+02:00.
    /// </summary>
    private static DateTimeOffset ToZone(DateTime utcTime, TimeZoneInfo timeZone) =>
        TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc)), timeZone);
}
