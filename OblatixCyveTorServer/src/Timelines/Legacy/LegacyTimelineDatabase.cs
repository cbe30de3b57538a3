/*
 * Maps each publish key to a short id, "1", "2" and so on, and maps an id back to its timeline.
 * Each mapping is a document stored under its publish key. Finding a timeline by id therefore
 * reads every mapping and then every timeline. New ids are handed out under a static lock that all
 * instances in the process share. Each new id is the number of stored mappings plus one.
 */
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines.Legacy;

/// <summary>
/// The ids that clients of protocol version 2 know timelines by: "1", "2", … given in turn to each
/// publish key ("LegacyTimelineId" documents of the core database).
/// </summary>
public class LegacyTimelineDatabase(DocumentDatabase documentDatabase, ITimelineService timelineService)
{
    private const string DocumentType = "LegacyTimelineId";

    /// <summary>
    /// Static, with one permit, so every instance of this class waits on the same lock when it
    /// creates an id.
    /// </summary>
    private static readonly SemaphoreSlim CreateLock = new(1, 1);

    public async Task<Timeline?> GetTimelineAsync(string legacyTimelineId, CancellationToken cancellationToken)
    {
        var legacyIds = await documentDatabase.GetAllAsync<LegacyTimelineId>(DocumentType, cancellationToken).ConfigureAwait(false);
        // Mappings are keyed by publish key, not by id, so finding one by id means a scan of all
        // of them; an unknown id gives null here.
        var publishKey = legacyIds.FirstOrDefault(l => l.Id == legacyTimelineId)?.PublishKey;
        if (publishKey == null)
        {
            return null;
        }

        var timelines = await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        // Null when no current timeline has the mapped publish key.
        return timelines.FirstOrDefault(t => t.PublishKey == publishKey);
    }

    public async Task<string> GetLegacyTimelineIdAsync(string publishKey, CancellationToken cancellationToken)
    {
        // Read first without the lock, because most publish keys already have an id.
        if (await documentDatabase.GetAsync<LegacyTimelineId>(DocumentType, publishKey, cancellationToken).ConfigureAwait(false) is { } existing)
        {
            return existing.Id;
        }

        // The wait stays outside the try, so a cancelled wait never releases a permit it did not
        // take.
        await CreateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Read again under the lock: another caller may have stored this key between the first
            // read and the wait.
            var legacyIds = await documentDatabase.GetAllAsync<LegacyTimelineId>(DocumentType, cancellationToken).ConfigureAwait(false);
            var legacyId = legacyIds.FirstOrDefault(l => l.PublishKey == publishKey);
            if (legacyId == null)
            {
                // Example: with three mappings stored, the new one gets id "4".
                legacyId = new LegacyTimelineId((legacyIds.Length + 1).ToString(), publishKey);
                await documentDatabase.SaveAsync(DocumentType, publishKey, legacyId, cancellationToken).ConfigureAwait(false);
            }

            return legacyId.Id;
        }
        finally
        {
            CreateLock.Release();
        }
    }

    private record LegacyTimelineId(string Id, string PublishKey);
}
