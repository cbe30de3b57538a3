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
    /// <summary>
    /// A timeline whose change log the server keeps, published by a client (or the server).
    /// </summary>
    public static CreateTimeline ServerMaster(string timelineKey, string? externalAddress, SystemEnvironment environment, int ownerId, string name,
        ChangeLogSchema schema, TimelineProperty[]? properties, SystemEnvironment currentEnvironment)
    {
        return new CreateTimeline(timelineKey, externalAddress, environment, ownerId, name, schema, properties, currentEnvironment, null);
    }
}
