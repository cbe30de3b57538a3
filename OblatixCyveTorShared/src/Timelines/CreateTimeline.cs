using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// A timeline to create: its key, home device, owner, name, schema and properties, and the device
/// that asks for it.
/// </summary>
public record CreateTimeline(string TimelineKey, string? ExternalAddress, SystemEnvironment Environment, int OwnerId, string Name,
    ChangeLogSchema Schema, TimelineProperty[]? Properties, SystemEnvironment CurrentEnvironment, string? Source)
{
    public DeviceUpdateState? DeviceUpdateState { get; init; }

    public Dictionary<int, string>? SourceIdMap { get; init; }

    /// <summary>
    /// A timeline whose change log the server keeps, published by a client (or the server).
    /// </summary>
    public static CreateTimeline ServerMaster(string timelineKey, string? externalAddress, SystemEnvironment environment, int ownerId, string name,
        ChangeLogSchema schema, TimelineProperty[]? properties, SystemEnvironment currentEnvironment)
    {
        return new CreateTimeline(timelineKey, externalAddress, environment, ownerId, name, schema, properties, currentEnvironment, null);
    }

    /// <summary>
    /// A timeline that a device fills by uploading activities (protocol version 2).
    /// </summary>
    public static CreateTimeline MasterWithActivitiesUpdateProtocol(string timelineKey, int ownerId, string name, ChangeLogSchema schema,
        TimelineProperty[]? properties, DeviceUpdateState deviceUpdateState, Dictionary<int, string> sourceIdMap, string? externalAddress, SystemEnvironment environment)
    {
        return new CreateTimeline(timelineKey, externalAddress, environment, ownerId, name, schema, properties, environment, null)
        {
            DeviceUpdateState = deviceUpdateState,
            SourceIdMap = sourceIdMap
        };
    }

    /// <summary>
    /// A timeline whose activities an outside source holds (read through the source's
    /// IExternalSourceActivityReader).
    /// </summary>
    public static CreateTimeline External(string key, string? externalAddress, SystemEnvironment environment, int ownerId, string name,
        ChangeLogSchema changeLogSchema, TimelineProperty[]? properties, SystemEnvironment currentEnvironment, TimelineSource source)
    {
        return new CreateTimeline(key, externalAddress, environment, ownerId, name, changeLogSchema, properties, currentEnvironment, source.Key);
    }
}
