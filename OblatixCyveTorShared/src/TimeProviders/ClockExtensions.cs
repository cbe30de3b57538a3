namespace Oblatix.CyveTor.Shared.TimeProviders;

public static class ClockExtensions
{
    /// <summary>
    /// A UTC time as the server's clock shows it.
    /// </summary>
    public static DateTime ToClockLocalTime(this DateTime utcTime) => DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// A clock time of the time zone as UTC; a time already marked UTC stays as it is.
    /// </summary>
    public static DateTime ToUtc(this TimeZoneInfo timeZone, DateTime clockTime) =>
        clockTime.Kind == DateTimeKind.Utc ? clockTime : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(clockTime, DateTimeKind.Unspecified), timeZone);

    /// <summary>
    /// A UTC time as the time zone's clock shows it.
    /// </summary>
    public static DateTime ToClock(this TimeZoneInfo timeZone, DateTime utcTime) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), timeZone);

    /// <summary>
    /// The provider's UTC time, marked as the kind given.
    /// </summary>
    public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider, DateTimeKind kind = DateTimeKind.Utc) => DateTime.SpecifyKind(timeProvider.GetUtcNow().UtcDateTime, kind);
}
