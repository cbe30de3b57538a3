namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// The time of an activity: a start before its end, each with the offset of its clock.
/// </summary>
public class ActivityTimeInterval
{
    private ActivityTimeInterval(DateTimeOffset start, DateTimeOffset end)
    {
        Start = start;
        End = end;
    }

    public DateTimeOffset Start { get; }

    public DateTimeOffset End { get; }

    /// <summary>
    /// The times as the clock showed them.
    /// </summary>
    public DateTime StartLocal => Start.DateTime;

    public DateTime EndLocal => End.DateTime;

    /// <summary>
    /// Null unless the start is before the end.
    /// </summary>
    public static ActivityTimeInterval? CreateValidOrNull(DateTimeOffset start, DateTimeOffset end) => start < end ? new ActivityTimeInterval(start, end) : null;
}
