using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.DeviceConnection;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// A log of changes that a device or the server publishes, owned by a user and homed on a device
/// (EnvironmentId). TimelineKey is chosen by its creator; PublishKey keys its change log and the
/// report data. Timestamp changes with every write.
/// </summary>
public record Timeline
{
    public string TimelineKey { get; init; }

    public string PublishKey { get; init; }

    public int OwnerId { get; init; }

    public string EnvironmentId { get; init; }

    public string Name { get; init; }

    public ChangeLogSchema Schema { get; init; }

    public string? Source { get; init; }

    public string? ExternalAddress { get; init; }

    public RandomSequence Timestamp { get; init; }

    public RandomSequence? LastChangeId { get; init; }

    public TimelineConnectionStates ConnectionState { get; init; }

    public TimelineProperty[] Properties { get; init; } = [];

    public DateTime CreatedUtcTime { get; init; }

    public DateTime UpdatedUtcTime { get; init; }

    /// <summary>
    /// Protocol version 2: the device's update state, and the entity id of each activity id the
    /// device sent.
    /// </summary>
    public DeviceUpdateState DeviceUpdateState { get; init; } = new(null, null);

    public Dictionary<int, string> SourceIdMap { get; init; } = new();

    /// <summary>
    /// The key of the change log the server keeps for the timeline, none for one kept elsewhere
    /// (ExternalAddress).
    /// </summary>
    [JsonIgnore]
    public string? PublicChangeLog => ExternalAddress == null ? PublishKey : null;

    public RandomSequence? GetLastChangeId() => LastChangeId;

    /// <summary>
    /// The kind of timeline its type belongs to ("Group" for applications and tags).
    /// </summary>
    public string GetTimelineTypeName() => Schema.BaseType?.Name ?? Schema.Type.Name;

    public string? GetDeviceDisplayName(TimelineEnvironment? timelineEnvironment) => timelineEnvironment?.GetShownName();
}
