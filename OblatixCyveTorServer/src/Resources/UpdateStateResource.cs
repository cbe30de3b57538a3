using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// Protocol version 2: the key the next upload must present and the device's data, and whether an
/// upload runs now.
/// </summary>
public class UpdateStateResource
{
    public string? TimelineId { get; set; }

    public bool IsLocked { get; set; }

    public string? UpdateKey { get; set; }

    public object? UpdateData { get; set; }

    public static UpdateStateResource Create(Timeline timeline, bool isLocked, string? legacyTimelineId)
    {
        return new UpdateStateResource
        {
            TimelineId = legacyTimelineId,
            IsLocked = isLocked,
            UpdateKey = timeline.DeviceUpdateState.UpdateKey,
            UpdateData = timeline.DeviceUpdateState.UpdateData
        };
    }
}
