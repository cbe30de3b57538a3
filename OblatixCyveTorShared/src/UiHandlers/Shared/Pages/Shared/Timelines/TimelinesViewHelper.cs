using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// How the pages name devices.
/// </summary>
public class TimelinesViewHelper
{
    /// <summary>
    /// The server's own device (where the users' tag timelines live) is "Server"; any other device
    /// has the name it is given.
    /// </summary>
    public string GetDeviceName(string environmentId, string serverEnvironmentId, Func<string> deviceName)
    {
        return environmentId == serverEnvironmentId ? "Server" : deviceName();
    }

    /// <summary>
    /// The name of the timeline's device, its environment looked up by id.
    /// </summary>
    public string? GetDeviceName(Timeline timeline, SystemEnvironment serverEnvironment, Func<string, TimelineEnvironment?> getEnvironment)
    {
        return GetDeviceName(timeline.EnvironmentId, serverEnvironment.EnvironmentId, () => timeline.GetDeviceDisplayName(getEnvironment(timeline.EnvironmentId)));
    }
}
