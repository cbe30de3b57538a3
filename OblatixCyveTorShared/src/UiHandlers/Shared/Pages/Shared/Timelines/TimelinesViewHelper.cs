using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// How the pages name devices, and whether they list every timeline.
/// </summary>
public class TimelinesViewHelper(TimelineServiceHelper timelineServiceHelper)
{
    /// <summary>
    /// Whether the user has timelines (that the current user may see, for another user) other than
    /// the ones listed.
    /// </summary>
    public async Task<bool> CheckForNewTimelines(string[] existingTimelineKeys, int userId, bool forOtherUser, CancellationToken cancellationToken)
    {
        var timelines = await timelineServiceHelper.GetTimelinesVisibleToCurrentUserAsync(cancellationToken).ConfigureAwait(false);
        return timelines.Any(t => t.OwnerId == userId && !existingTimelineKeys.Contains(t.TimelineKey));
    }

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
