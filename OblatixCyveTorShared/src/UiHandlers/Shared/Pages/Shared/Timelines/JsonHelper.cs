namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// The pages send clock times as milliseconds since 1970 as if the clock were UTC.
/// </summary>
public static class JsonHelper
{
    public static DateTime FromJsonDateTime(long milliseconds) => DateTime.SpecifyKind(DateTime.UnixEpoch.AddMilliseconds(milliseconds), DateTimeKind.Unspecified);

    /// <summary>
    /// The clock time at the UTC offset given in minutes.
    /// </summary>
    public static DateTimeOffset FromJsonDateTime(long milliseconds, int offsetMinutes) => new(FromJsonDateTime(milliseconds), TimeSpan.FromMinutes(offsetMinutes));
}
