namespace Oblatix.CyveTor.Shared.Helpers;

public static class DateTimeOffsetExtensions
{
    /// <summary>
    /// The date the time's own clock shows.
    /// </summary>
    public static DateOnly ToDateOnly(this DateTimeOffset time) => DateOnly.FromDateTime(time.DateTime);
}
