namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// Where a device that uploads activities (protocol version 2) stands: the key its next upload must
/// present, and what the device keeps with it.
/// </summary>
public record DeviceUpdateState(string? UpdateKey, object? UpdateData);
