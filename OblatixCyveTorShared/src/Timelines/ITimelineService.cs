using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Timelines;

public interface ITimelineService
{
    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken = default);

    Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Throws DBConcurrencyException when a timeline with the key exists.
    /// </summary>
    Task<Timeline> CreateTimelineAsync(CreateTimeline createTimeline, CancellationToken cancellationToken = default);

    Task DeleteTimelineAsync(string timelineKey, string reason, SystemEnvironment? systemEnvironment, CancellationToken cancellationToken = default);

    Task<Timeline> RenameTimelineAsync(Timeline timeline, string name, CancellationToken cancellationToken = default);

    /// <summary>
    /// The changes after the given one (all without one), at most max. Throws
    /// TimelineNotFoundException, and DBConcurrencyException when the given change is not in the log.
    /// </summary>
    Task<TimelineChanges> GetNewPublicChangesAsync(string timelineKey, RandomSequence? afterChangeId, int max, CancellationToken cancellationToken);

    /// <summary>
    /// Appends the changes (each gets its change id) and keeps the activities among them for the
    /// reports.
    /// </summary>
    Task<Timeline> AddChangesAsync(Timeline timeline, Change[] changes, string? reason, SystemEnvironment environment, bool reenableSource, CancellationToken cancellationToken);

    /// <summary>
    /// Appends the changes of an upload (protocol version 2) and stores the device's new update
    /// state and activity id map with them.
    /// </summary>
    Task<Timeline> AddLegacyTimelineChangesAsync(Timeline timeline, Change[] changes, string? reason, DeviceUpdateState deviceUpdateState,
        Dictionary<int, string> sourceIdMap, SystemEnvironment environment, CancellationToken cancellationToken);

    Task<Timeline> SetPropertyUpdatesAsync(Timeline timeline, TimelinePropertyUpdates propertyUpdates, CancellationToken cancellationToken);

    Task SetHomeEnvironmentAsync(Timeline timeline, string environmentId, bool reenableSource, SystemEnvironment environment);
}
