namespace Oblatix.CyveTor.Shared.Timelines.DeviceConnection;

public enum TimelineConnectionStates
{
    Connected,

    /// <summary>
    /// Its source (a device or an outside service) no longer feeds it; no changes are taken.
    /// </summary>
    Disconnected
}
