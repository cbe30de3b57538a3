/*
 * A timeline lives as one whole document keyed by TimelineKey, and its changes as rows keyed by
 * PublishKey and Sequence. Configure must have created the table before the change-log methods
 * run. Every later write goes through UpdateAsync, which advances Timestamp, so callers must keep
 * working with the record each method returns.
 */
using System.Data;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.DeviceConnection;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// The timelines ("Timeline" documents) and their change logs (table TimelineChanges of the core
/// database, by publish key and sequence). The activities among the changes go to the reports.
/// </summary>
public class TimelineService(DocumentDatabase documentDatabase, TimelineEnvironmentDatabase timelineEnvironmentDatabase,
    IActivityReportDatabase activityReportDatabase, TimeProvider timeProvider, GlobalAppSettings appSettings) : ITimelineService, IDocumentDatabase
{
    private const string DocumentType = "Timeline";

    /// <summary>
    /// Makes the existence check and the save in CreateTimelineAsync one step for creates through
    /// this instance, so two creates of the same key cannot both pass the check.
    /// </summary>
    private readonly SemaphoreSlim _createLock = new(1, 1);

    /// <summary>
    /// Blocks the calling thread on the open and on the create, since it runs synchronously.
    /// </summary>
    public void Configure()
    {
        var core = documentDatabase.ConnectionInfo;
        using var connection = core.OpenAsync(CancellationToken.None).GetAwaiter().GetResult();
        // The primary key allows one row per sequence for each timeline, so inserting a sequence
        // already stored fails.
        core.ExecuteAsync(connection, core.CreateTableIfMissing("TimelineChanges",
            $"PublishKey {core.KeyTextType} NOT NULL, Sequence BIGINT NOT NULL, ChangeId {core.KeyTextType} NOT NULL, Content {core.TextType} NOT NULL, " +
            "PRIMARY KEY (PublishKey, Sequence)"), CancellationToken.None).GetAwaiter().GetResult();
    }

    public Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken = default)
    {
        return documentDatabase.GetAsync<Timeline>(DocumentType, timelineKey, cancellationToken);
    }

    public Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken) => documentDatabase.GetAllAsync<Timeline>(DocumentType, cancellationToken);

    public async Task<Timeline> CreateTimelineAsync(CreateTimeline createTimeline, CancellationToken cancellationToken = default)
    {
        await _createLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A timeline that already exists under this key is rejected rather than overwritten.
            if (await GetTimelineAsync(createTimeline.TimelineKey, cancellationToken).ConfigureAwait(false) != null)
            {
                throw new DBConcurrencyException("Timeline with the same key already exist.");
            }

            // Created or updated with the owner OwnerOf gives, which is null for the server's own
            // device or an outside source.
            var environment = await timelineEnvironmentDatabase.CreateOrUpdateSystemEnvironmentAsync(createTimeline.Environment, OwnerOf(createTimeline.Environment, createTimeline.OwnerId, createTimeline.Source), cancellationToken).ConfigureAwait(false);
            // An environment with no owner passes; only one owned by a different user stops the
            // create.
            if (environment?.OwnerId is { } ownerId && ownerId != createTimeline.OwnerId)
            {
                throw new InvalidOperationException($"Environment '{createTimeline.Environment.EnvironmentId}' belongs to another user.");
            }

            // Read once, so CreatedUtcTime and UpdatedUtcTime start equal.
            var now = timeProvider.GetUtcNow().UtcDateTime;
            var timeline = new Timeline
            {
                TimelineKey = createTimeline.TimelineKey,
                PublishKey = Guid.NewGuid().ToString("N"),
                OwnerId = createTimeline.OwnerId,
                EnvironmentId = createTimeline.Environment.EnvironmentId,
                Name = createTimeline.Name,
                Schema = createTimeline.Schema,
                Source = createTimeline.Source,
                ExternalAddress = createTimeline.ExternalAddress,
                Timestamp = RandomSequence.First(),
                Properties = createTimeline.Properties ?? [],
                DeviceUpdateState = createTimeline.DeviceUpdateState ?? new DeviceUpdateState(null, null),
                SourceIdMap = createTimeline.SourceIdMap ?? new Dictionary<int, string>(),
                CreatedUtcTime = now,
                UpdatedUtcTime = now
            };

            // Saved directly rather than through UpdateAsync, so a new timeline keeps Timestamp at
            // RandomSequence.First().
            await SaveAsync(timeline, cancellationToken).ConfigureAwait(false);
            return timeline;
        }
        finally
        {
            _createLock.Release();
        }
    }

    public async Task DeleteTimelineAsync(string timelineKey, string reason, SystemEnvironment? environment, CancellationToken cancellationToken = default)
    {
        // The timeline is read first because the change rows and report data are keyed by its
        // PublishKey, not by TimelineKey; a missing timeline returns quietly.
        var timeline = await GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
        if (timeline == null)
        {
            return;
        }

        var core = documentDatabase.ConnectionInfo;
        await documentDatabase.DeleteAsync(DocumentType, timelineKey, cancellationToken).ConfigureAwait(false);
        await using (var connection = await core.OpenAsync(cancellationToken).ConfigureAwait(false))
        {
            await core.ExecuteAsync(connection, "DELETE FROM TimelineChanges WHERE PublishKey = @key", cancellationToken, ("@key", timeline.PublishKey)).ConfigureAwait(false);
        }

        await activityReportDatabase.DeleteTimelineAsync(timeline.PublishKey, cancellationToken).ConfigureAwait(false);
        ApplicationLog.WriteInfo($"Timeline '{timelineKey}' deleted ({reason}) from environment '{environment?.EnvironmentId}'.");
    }

    /// <summary>
    /// Goes through UpdateAsync, so a rename also advances Timestamp.
    /// </summary>
    public Task<Timeline> RenameTimelineAsync(Timeline timeline, string name, CancellationToken cancellationToken = default)
    {
        return UpdateAsync(timeline with { Name = name }, cancellationToken);
    }

    /// <summary>
    /// Turns afterChangeId into its Sequence, then reads the later rows in order and keeps the
    /// first max. With the given change at sequence 5, max 2 and rows 6, 7 and 8 stored, it returns
    /// the changes of 6 and 7.
    /// </summary>
    public async Task<TimelineChanges> GetNewPublicChangesAsync(string timelineKey, RandomSequence? afterChangeId, int max, CancellationToken cancellationToken)
    {
        var timeline = await GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false) ?? throw new TimelineNotFoundException(timelineKey);
        var core = documentDatabase.ConnectionInfo;
        // Without afterChangeId, the query returns every row whose Sequence is greater than 0.
        var after = 0L;

        if (afterChangeId != null)
        {
            var sequences = await core.QueryAsync("SELECT Sequence FROM TimelineChanges WHERE PublishKey = @key AND ChangeId = @changeId",
                r => r.GetInt64(0), cancellationToken, ("@key", timeline.PublishKey), ("@changeId", afterChangeId.Format())).ConfigureAwait(false);
            // No match, or more than one, throws DBConcurrencyException instead of guessing where
            // the caller stands.
            after = sequences.Length == 1 ? sequences[0] : throw new DBConcurrencyException($"Change '{afterChangeId.Format()}' is not in the change log.");
        }

        // Every later row is read, and max is applied in memory; a max of 0 gives an empty array.
        var contents = await core.QueryAsync("SELECT Content FROM TimelineChanges WHERE PublishKey = @key AND Sequence > @after ORDER BY Sequence",
            r => r.GetString(0), cancellationToken, ("@key", timeline.PublishKey), ("@after", after)).ConfigureAwait(false);

        return new TimelineChanges(timeline, contents.Take(max).Select(c => JsonConvert.DeserializeObject<Change>(c, JsonSettings.Default)!).ToArray());
    }

    /// <summary>
    /// Numbers the changes on from LastChangeId and inserts them in one transaction. After the
    /// commit it saves the stored changes to the reports, updates the environment and saves the
    /// timeline with the last id given. An empty array stores no rows and leaves LastChangeId as it
    /// was, but Timestamp still advances.
    /// </summary>
    public async Task<Timeline> AddChangesAsync(Timeline timeline, Change[] changes, string? reason, SystemEnvironment environment, bool reenableSource, CancellationToken cancellationToken)
    {
        var core = documentDatabase.ConnectionInfo;
        var changeId = timeline.LastChangeId;
        var stored = new List<Change>();

        await using (var connection = await core.OpenAsync(cancellationToken).ConfigureAwait(false))
        await using (var transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
        {
            foreach (var change in changes)
            {
                // With LastChangeId x and three changes, they get x.Next(), then its Next, then
                // that one's Next; a timeline with no changes yet starts from First.
                changeId = changeId?.Next() ?? RandomSequence.First();
                // The stored JSON carries the same id as the ChangeId column, so readers see the
                // id in the change itself.
                var storedChange = change with { ChangeId = changeId };
                await using var insert = core.CreateCommand(connection,
                    "INSERT INTO TimelineChanges (PublishKey, Sequence, ChangeId, Content) VALUES (@key, @sequence, @changeId, @content)",
                    ("@key", timeline.PublishKey), ("@sequence", changeId.Sequence), ("@changeId", changeId.Format()),
                    ("@content", JsonConvert.SerializeObject(storedChange, JsonSettings.Default)));
                // Enlists the insert in the batch, so a failure before the commit leaves none of
                // these rows behind.
                insert.Transaction = transaction;
                await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                stored.Add(storedChange);
            }

            // The reports, environment and timeline are updated only after the rows are committed.
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        await activityReportDatabase.SaveChangesAsync(timeline.PublishKey, stored, cancellationToken).ConfigureAwait(false);
        await timelineEnvironmentDatabase.CreateOrUpdateSystemEnvironmentAsync(environment, OwnerOf(environment, timeline.OwnerId, timeline.Source), cancellationToken).ConfigureAwait(false);

        // ConnectionState becomes Connected only when reenableSource is set; otherwise it keeps
        // its value.
        return await UpdateAsync(timeline with
        {
            LastChangeId = changeId,
            ConnectionState = reenableSource ? TimelineConnectionStates.Connected : timeline.ConnectionState
        }, cancellationToken).ConfigureAwait(false);
    }

    public async Task<Timeline> AddLegacyTimelineChangesAsync(Timeline timeline, Change[] changes, string? reason, DeviceUpdateState deviceUpdateState,
        Dictionary<int, string> sourceIdMap, SystemEnvironment environment, CancellationToken cancellationToken)
    {
        // Two saves follow, so Timestamp advances twice: from t to t.Next() here, and once more
        // below.
        var updated = await AddChangesAsync(timeline, changes, reason, environment, false, cancellationToken).ConfigureAwait(false);
        return await UpdateAsync(updated with { DeviceUpdateState = deviceUpdateState, SourceIdMap = sourceIdMap }, cancellationToken).ConfigureAwait(false);
    }

    public Task<Timeline> SetPropertyUpdatesAsync(Timeline timeline, TimelinePropertyUpdates propertyUpdates, CancellationToken cancellationToken)
    {
        // The updates are applied to the timeline's current properties, and the result replaces
        // the whole array.
        return UpdateAsync(timeline with { Properties = propertyUpdates.ApplyTo(timeline.Properties) }, cancellationToken);
    }

    public Task SetHomeEnvironmentAsync(Timeline timeline, string environmentId, bool reenableSource, SystemEnvironment environment)
    {
        return UpdateAsync(timeline with
        {
            EnvironmentId = environmentId,
            ConnectionState = reenableSource ? TimelineConnectionStates.Connected : timeline.ConnectionState
        }, CancellationToken.None);
    }

    /// <summary>
    /// The server's own device, which every user's tag timelines are homed on, belongs to no user;
    /// nor does the device of an outside source (a timeline with Source), which its users share.
    /// </summary>
    private int? OwnerOf(SystemEnvironment environment, int ownerId, string? source)
    {
        // Null when the timeline has a source or the device is the current system environment;
        // otherwise the given owner.
        return source != null || environment.EnvironmentId == appSettings.GetSnapshot().GetCurrentSystemEnvironment().EnvironmentId ? null : ownerId;
    }

    private async Task<Timeline> UpdateAsync(Timeline timeline, CancellationToken cancellationToken)
    {
        // Each write moves Timestamp on by one Next and stamps the current UTC time. Passing an
        // old record again would compute the same Timestamp as before.
        var updated = timeline with { Timestamp = timeline.Timestamp.Next(), UpdatedUtcTime = timeProvider.GetUtcNow().UtcDateTime };
        await SaveAsync(updated, cancellationToken).ConfigureAwait(false);
        return updated;
    }

    private Task SaveAsync(Timeline timeline, CancellationToken cancellationToken)
    {
        // Writes the whole document under TimelineKey, replacing what was stored.
        return documentDatabase.SaveAsync(DocumentType, timeline.TimelineKey, timeline, cancellationToken);
    }
}
