/*
 * Gives the timeline's ConnectionState property unchanged.
 */
namespace Oblatix.CyveTor.Shared.Timelines.DeviceConnection;

public static class TimelineConnectionExtensions
{
    public static TimelineConnectionStates GetConnectionState(this Timeline timeline) => timeline.ConnectionState;
}
