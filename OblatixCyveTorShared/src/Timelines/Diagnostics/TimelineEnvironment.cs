using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Timelines.Diagnostics;

/// <summary>
/// A device that timelines are homed on: what its client last told of it, its owner, and the
/// name its owner gave it.
/// </summary>
public record TimelineEnvironment(SystemEnvironment Environment, int? OwnerId, string? DeviceDisplayName)
{
    /// <summary>
    /// The name the device is shown by: its owner's name for it, else the one its client sent.
    /// </summary>
    public string? GetShownName() => DeviceDisplayName ?? Environment["deviceName"];
}
