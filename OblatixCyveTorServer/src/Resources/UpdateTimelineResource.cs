namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// Protocol version 2: the device's new display name ("" clears it; left out keeps it).
/// </summary>
public class UpdateTimelineResource
{
    public string? UpdateDeviceDisplayName { get; set; }
}
