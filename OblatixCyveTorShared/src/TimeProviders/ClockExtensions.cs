namespace Oblatix.CyveTor.Shared.TimeProviders;

public static class ClockExtensions
{
    /// <summary>
    /// A UTC time as the server's clock shows it.
    /// </summary>
    public static DateTime ToClockLocalTime(this DateTime utcTime) => DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// The provider's UTC time, marked as the kind given.
    /// </summary>
    public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider, DateTimeKind kind = DateTimeKind.Utc) => DateTime.SpecifyKind(timeProvider.GetUtcNow().UtcDateTime, kind);
}
