namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// Changes to append, with the last change and the device the client expects the timeline to have.
/// </summary>
public class V3ChangesPostRequestResource
{
    public string? ExpectedLastChangeId { get; set; }

    public string? ExpectedEnvironmentId { get; set; }

    public V3SchemaResource? Schema { get; set; }

    public V3ChangeResource[] Changes { get; set; } = [];
}
