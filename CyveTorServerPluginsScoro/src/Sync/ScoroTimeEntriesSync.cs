/*
 * Pushes each user's tagged time to Scoro as time entries, keeping one record per activity so that
 * later runs send only differences. A run needs SyncToScoro, a sync start date and a
 * configuration. It then reads the tenant's synced records once. For each user with a stored Scoro
 * user, it maps tag activities from the start date until now onto task ids through the tag
 * combinations cache. It creates or modifies the matching entries, deletes those whose activity no
 * longer maps, and saves a report. A record's Content is the serialized request data, so any
 * change in times, task or notes counts as a change.
 */
using System.Text.Json;
using CyveTor.Server.Plugins.Scoro.DataAccess;
using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using CyveTor.Server.Plugins.Scoro.Reporting.Database;
using CyveTor.Server.Plugins.Scoro.Settings;
using CyveTor.Server.Plugins.Scoro.Sync.SyncedTimeEntries;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Plugins.Scoro.Sync;

/// <summary>
/// Sends tagged time to Scoro: each tag activity since the sync start date whose tags are those of
/// a Scoro task becomes a time entry of the user's Scoro user on that task. An activity that changed
/// changes its entry, one that is gone deletes it. Each user's run ends in a sync report.
/// </summary>
public class ScoroTimeEntriesSync(GlobalAppSettings globalAppSettings, ISecretEncryption encryption, IUserDatabase userDatabase, ServerTagTimelineService serverTagTimelineService,
    IActivityReportDatabase activityReportDatabase, TagCombinationsCache tagCombinationsCache, DataAccessApi dataAccessApi,
    ScoroSyncedTimeEntriesDatabase syncedTimeEntriesDatabase, ScoroSyncReportDatabase syncReportDatabase, TimeProvider timeProvider)
{
    public async Task SyncAsync(CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshot();
        var settings = snapshot.GetScoroSettings();
        var startDate = snapshot.GetScoroSyncStartDate();
        // A missing setting, start date or configuration ends the run before any user is reported.
        if (settings is not { SyncToScoro: true } || startDate == null || snapshot.GetScoroConfiguration(encryption) == null)
        {
            return;
        }

        // The start date is taken as local midnight and converted to UTC. The to value is also the
        // time stamped on every report of this run.
        var (from, to) = (startDate.Value.ToDateTime(TimeOnly.MinValue, DateTimeKind.Local).ToUniversalTime(), timeProvider.GetUtcNow().UtcDateTime);
        // Read once before the loop. Records saved or deleted during the run do not change this
        // list.
        var synced = await syncedTimeEntriesDatabase.GetAllForTenantAsync(cancellationToken).ConfigureAwait(false);
        foreach (var user in await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
        {
            // Users without a stored Scoro user are skipped and get no report.
            if (globalAppSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetScoroUserData(encryption) is not { } scoroUser)
            {
                continue;
            }

            // Declared outside the try, so an error report still shows the work done before the
            // failure.
            var (created, changed, deleted) = (0, 0, 0);
            try
            {
                // Combinations are keyed case-insensitively by display key. When several share a
                // key, the first one's task id is used.
                var taskIds = (await tagCombinationsCache.GetAsync(settings.AssignedOnly ? user.UserId : null, cancellationToken).ConfigureAwait(false))
                    .GroupBy(c => c.Tags.GetDisplayKey(), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First().TaskId, StringComparer.OrdinalIgnoreCase);
                var timeline = await serverTagTimelineService.GetServerTagTimelineAsync(user.UserId, cancellationToken).ConfigureAwait(false);
                // Without a timeline there are no activities, so every earlier record of this user
                // is deleted further down.
                var activities = timeline == null ? [] : await activityReportDatabase.GetActivitiesAsync(timeline.PublishKey, from, to, cancellationToken).ConfigureAwait(false);
                // An activity whose tagCombination key has no match gets task id 0 from
                // GetValueOrDefault and is dropped. A repeated EntityId would make ToDictionary
                // throw, and that error becomes this user's report.
                var entries = activities
                    .Select(a => (a.EntityId, TaskId: taskIds.GetValueOrDefault((a.Values.Value<string>("tagCombination") ?? "").GetTagCombinationDisplayKeyFromName()), Activity: a))
                    .Where(e => e.TaskId != 0)
                    .ToDictionary(e => e.EntityId, e => ToTimeEntry(e.Activity, e.TaskId, scoroUser.UserId));

                foreach (var (activityId, entry) in entries)
                {
                    // Serialized while TimeEntryId is still null, so the new content compares like
                    // for like with the stored one.
                    var content = JsonSerializer.Serialize(entry);
                    var existing = synced.FirstOrDefault(s => s.ActivityId == activityId);
                    if (existing == null)
                    {
                        // The id Scoro returns is kept in the record so that later runs can modify
                        // or delete this entry.
                        var timeEntry = await dataAccessApi.CreateTimeEntryAsync(new ScoroTimeEntryRequest(entry), cancellationToken).ConfigureAwait(false);
                        // The record of a created entry is saved even when the sync is cancelled, so it is never created twice.
                        await syncedTimeEntriesDatabase.SaveAsync(new ScoroSyncedTimeEntry(syncedTimeEntriesDatabase.Tenant, activityId, user.UserId, timeEntry.TimeEntryId, content), CancellationToken.None)
                            .ConfigureAwait(false);
                        created++;
                    }
                    else if (existing.Content != content)
                    {
                        // Sends the stored Scoro id with the new data, then stores the new content
                        // so the same change is not sent again.
                        await dataAccessApi.ModifyTimeEntryAsync(new ScoroTimeEntryRequest(entry with { TimeEntryId = existing.TimeEntryId }), cancellationToken).ConfigureAwait(false);
                        await syncedTimeEntriesDatabase.SaveAsync(existing with { Content = content }, cancellationToken).ConfigureAwait(false);
                        changed++;
                    }
                }

                // Covers this user's records whose activity is gone, no longer maps to a task, or
                // lies outside the from-to range of this run.
                foreach (var gone in synced.Where(s => s.UserId == user.UserId && !entries.ContainsKey(s.ActivityId)))
                {
                    await dataAccessApi.DeleteTimeEntryAsync(gone.TimeEntryId, cancellationToken).ConfigureAwait(false);
                    await syncedTimeEntriesDatabase.DeleteAsync(gone, cancellationToken).ConfigureAwait(false);
                    deleted++;
                }

                // An error of null marks a run that finished.
                await syncReportDatabase.SaveAsync(user.UserId, to, created, changed, deleted, null, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (!cancellationToken.IsCancellationRequested)
            {
                // A cancelled run is not caught and ends without this report. Any other error
                // stores its message, and the loop moves on to the next user.
                await syncReportDatabase.SaveAsync(user.UserId, to, created, changed, deleted, exception.Message, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private static ScoroTimeEntryRequestData ToTimeEntry(StoredActivity activity, int taskId, int scoroUserId)
    {
        // Measured from the stored start and end. The same span drives the Duration text below.
        var duration = activity.EndTime - activity.StartTime;
        // Hours are not wrapped at a day, so a span of 1 day, 2 h, 5 min and 7 s becomes 26:05:07.
        // The activity's notes become the description.
        return new ScoroTimeEntryRequestData(null, taskId, scoroUserId, activity.Values.Value<string>("notes"), ToScoroTime(activity.StartTime), ToScoroTime(activity.EndTime),
            $"{(int)duration.TotalHours:00}:{duration.Minutes:00}:{duration.Seconds:00}");
    }

    /// <summary>
    /// The value is treated as UTC whatever its Kind. A UTC DateTimeOffset has a zero offset, so
    /// the text always ends in +00:00.
    /// </summary>
    private static string ToScoroTime(DateTime utcTime) => new DateTimeOffset(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc)).ToString("yyyy-MM-ddTHH:mm:sszzz");
}
