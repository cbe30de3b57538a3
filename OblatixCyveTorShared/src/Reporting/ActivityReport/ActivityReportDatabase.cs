/*
 * Stores and reads timeline activities in one Activities table, with a row per timeline publish
 * key and entity id, start and end kept as whole Unix seconds and all values as JSON text.
 * InitializeAsync has to run first so that the database is upgraded and the table exists.
 * SaveChangesAsync writes rows through TryGetTime and ToSeconds, and the read methods turn stored
 * seconds back into UTC times with ToTime. The two range queries share one overlap rule. The
 * common-group lookup scans the "name" value of every row of all timelines.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.Models.Grouping;

using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The activities in the reports database, table Activities: one row for each entity with a
/// "start" and an "end" value, times in UTC seconds since 1970.
/// </summary>
public class ActivityReportDatabase(DatabaseConnectionInfo reports) : IActivityReportDatabase
{
    public const string DbKind = "Reports";
    private const int Version = 1;

    public async Task InitializeAsync(DatabaseUpgrades databaseUpgrades, CancellationToken cancellationToken)
    {
        // Upgrades run before the table statement, which does nothing when the table already
        // exists, so existing rows are kept.
        await databaseUpgrades.UpgradeAsync(reports, DbKind, Version, cancellationToken).ConfigureAwait(false);
        await using var connection = await reports.OpenAsync(cancellationToken).ConfigureAwait(false);
        // The primary key allows one row per entity of a timeline, which SaveChangesAsync keeps by
        // deleting before inserting.
        await reports.ExecuteAsync(connection, reports.CreateTableIfMissing("Activities",
            $"PublishKey {reports.KeyTextType} NOT NULL, EntityId {reports.KeyTextType} NOT NULL, StartTime BIGINT NOT NULL, EndTime BIGINT NOT NULL, " +
            $"Content {reports.TextType}, PRIMARY KEY (PublishKey, EntityId)"), cancellationToken).ConfigureAwait(false);
    }

    public async IAsyncEnumerable<TimelineActivitySummary> GetTimelineActivitySummaries(string[] timelinePublishKeys, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var publishKey in timelinePublishKeys)
        {
            // One query per key, in the order given. MIN and MAX over no rows still return a
            // single row of NULLs, which maps to null, so a key without activities yields no
            // summary.
            var rows = await reports.QueryAsync("SELECT MIN(StartTime), MAX(EndTime) FROM Activities WHERE PublishKey = @key",
                r => r.IsDBNull(0) ? null : new TimelineActivitySummary(publishKey, ToTime(r.GetInt64(0)), ToTime(r.GetInt64(1))),
                cancellationToken, ("@key", publishKey)).ConfigureAwait(false);

            if (rows.SingleOrDefault() is { } summary)
            {
                yield return summary;
            }
        }
    }

    public async IAsyncEnumerable<IGrouping<string, ActivityTime>> GetActivityTimesAsync(string[] timelinePublishKeys, DateTime from, DateTime to, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var publishKey in timelinePublishKeys)
        {
            // An activity counts when it ends after from and starts before to, compared in whole
            // seconds. With from at 100, an activity running 50..100 is left out and one running
            // 50..101 is kept.
            var activities = await reports.QueryAsync(
                "SELECT EntityId, StartTime, EndTime FROM Activities WHERE PublishKey = @key AND EndTime > @from AND StartTime < @to ORDER BY StartTime",
                r => new ActivityTime(r.GetString(0), ToTime(r.GetInt64(1)), ToTime(r.GetInt64(2))),
                cancellationToken, ("@key", publishKey), ("@from", ToSeconds(from)), ("@to", ToSeconds(to))).ConfigureAwait(false);

            // All rows share the one key, so this yields a single group for the timeline, or none
            // when it has no activity in range.
            foreach (var group in activities.GroupBy(_ => publishKey))
            {
                yield return group;
            }
        }
    }

    public Task<JObject[]> GetActivityValuesAsync(string timelinePublishKey, CancellationToken cancellationToken)
    {
        return reports.QueryAsync("SELECT Content FROM Activities WHERE PublishKey = @key ORDER BY EndTime DESC",
            r => JObject.Parse(r.GetString(0)), cancellationToken, ("@key", timelinePublishKey));
    }

    public Task<StoredActivity[]> GetActivitiesAsync(string timelinePublishKey, DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        return reports.QueryAsync(
            "SELECT EntityId, StartTime, EndTime, Content FROM Activities WHERE PublishKey = @key AND EndTime > @from AND StartTime < @to ORDER BY StartTime",
            r => new StoredActivity(r.GetString(0), ToTime(r.GetInt64(1)).DateTime, ToTime(r.GetInt64(2)).DateTime, JObject.Parse(r.GetString(3))),
            cancellationToken, ("@key", timelinePublishKey), ("@from", ToSeconds(from)), ("@to", ToSeconds(to)));
    }

    public async Task<ActivityReportCommonGroup[]> GetCommonGroupsAsync(IEnumerable<int> commonIds, CancellationToken cancellationToken)
    {
        var ids = commonIds.ToHashSet();
        // Reads every row of every timeline. Rows without a string "name" give null and are
        // dropped by OfType below.
        var names = await reports.QueryAsync("SELECT Content FROM Activities", r => JObject.Parse(r.GetString(0)).Value<string>("name"), cancellationToken).ConfigureAwait(false);
        // DistinctBy keeps the first spelling seen for each common id, and that spelling becomes
        // the group's Name. Ids that were not asked for are filtered out afterwards.
        return names.OfType<string>().DistinctBy(ActivityReportCommonGroup.GetCommonId).Where(n => ids.Contains(ActivityReportCommonGroup.GetCommonId(n)))
            .Select(n => ActivityReportCommonGroup.Create(ReportGroupType.Application, n)).ToArray();
    }

    /// <summary>
    /// A set entity with a start and an end is stored (replacing its earlier values); a deleted
    /// one, or one set without them, is removed.
    /// </summary>
    public async Task SaveChangesAsync(string timelinePublishKey, IEnumerable<Change> changes, CancellationToken cancellationToken)
    {
        await using var connection = await reports.OpenAsync(cancellationToken).ConfigureAwait(false);
        // All deletes and inserts share one transaction. If any step throws before CommitAsync,
        // disposing the transaction rolls it back and no change of the batch is kept.
        await using var transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        foreach (var change in changes)
        {
            // Every change first removes the entity's row, so a Set replaces it, while a Delete or
            // a Set lacking either time leaves none. When an entity appears twice in the batch,
            // the later change wins.
            await using var delete = reports.CreateCommand(connection, "DELETE FROM Activities WHERE PublishKey = @key AND EntityId = @entity",
                ("@key", timelinePublishKey), ("@entity", change.EntityId));
            delete.Transaction = transaction;
            await delete.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

            // Both times must be readable. The row stores them as seconds and the whole value set
            // as JSON.
            if (change.Action == ChangeAction.Set && TryGetTime(change, "start", out var start) && TryGetTime(change, "end", out var end))
            {
                await using var insert = reports.CreateCommand(connection,
                    "INSERT INTO Activities (PublishKey, EntityId, StartTime, EndTime, Content) VALUES (@key, @entity, @start, @end, @content)",
                    ("@key", timelinePublishKey), ("@entity", change.EntityId), ("@start", ToSeconds(start)), ("@end", ToSeconds(end)), ("@content", change.Values.ToJson()));
                insert.Transaction = transaction;
                await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteTimelineAsync(string timelinePublishKey, CancellationToken cancellationToken)
    {
        await using var connection = await reports.OpenAsync(cancellationToken).ConfigureAwait(false);
        await reports.ExecuteAsync(connection, "DELETE FROM Activities WHERE PublishKey = @key", cancellationToken, ("@key", timelinePublishKey)).ConfigureAwait(false);
    }

    private static bool TryGetTime(Change change, string name, out DateTime time)
    {
        time = default;
        // A value already held as a DateTime is converted to UTC. Any other value is parsed from
        // its invariant-culture text, read as UTC when it carries no offset and converted to UTC
        // when it does. A missing value, or null Values, gives false.
        if (change.Values?.GetValueOrDefault(name) is JValue { Value: DateTime dateTime })
        {
            time = dateTime.ToUniversalTime();
            return true;
        }

        return change.Values?.GetValueOrDefault(name) is JValue value
               && DateTime.TryParse(value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time);
    }

    /// <summary>
    /// Converts to UTC and marks the kind as UTC so the offset is zero. The sub-second part is
    /// dropped, so 90.7 seconds after the Unix epoch is stored as 90.
    /// </summary>
    private static long ToSeconds(DateTime time) => new DateTimeOffset(DateTime.SpecifyKind(time.ToUniversalTime(), DateTimeKind.Utc)).ToUnixTimeSeconds();

    /// <summary>
    /// Inverse of ToSeconds, giving a UTC time, so a stored 90 reads back as 90 seconds after the
    /// Unix epoch.
    /// </summary>
    private static DateTimeSeconds ToTime(long seconds) => new(DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime);
}
