namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// Property updates, prepared against the timeline's timestamp.
/// </summary>
public class V3TimelinePropertiesPostRequestResource
{
    public string? Timestamp { get; set; }

    public V3TimelinePropertyResource[] Properties { get; set; } = [];
}
