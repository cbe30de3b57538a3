using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

/// <summary>
/// Turns the activities of an upload (protocol version 2) into changes: an activity id the device
/// sent before changes the same entity, a new one gets an entity id that the map keeps.
/// </summary>
public class LegacyTimelineChangeGenerator
{
    public Task<LegacyTimelineChanges> CreateChangesAsync(Timeline timeline, ActivityUpdatesResource activityUpdates, CancellationToken cancellationToken)
    {
        var sourceIdMap = new Dictionary<int, string>(timeline.SourceIdMap);
        var changes = (activityUpdates.Activities ?? []).Select(activity =>
        {
            if (!sourceIdMap.TryGetValue(activity.Id, out var entityId))
            {
                entityId = Guid.NewGuid().ToString("N");
                sourceIdMap[activity.Id] = entityId;
            }

            return activity.IsDeleted
                ? new Change(null, entityId, ChangeAction.Delete, null)
                : new Change(null, entityId, ChangeAction.Set, activity.Values);
        }).ToArray();

        return Task.FromResult(new LegacyTimelineChanges(changes, sourceIdMap));
    }
}

public record LegacyTimelineChanges(Change[] Changes, Dictionary<int, string> SourceIdMap);
