namespace Oblatix.CyveTor.Shared.TimeProviders;

public static class ClockExtensions
{
    /// <summary>
    /// A UTC time as the server's clock shows it.
    /// </summary>
    public static DateTime ToClockLocalTime(this DateTime utcTime) => DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime();
}
