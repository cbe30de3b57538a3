/*
 * Holds a DateTime cut down to the whole second with its Kind kept, so values compare and match
 * without sub-second ticks.
 */
namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A point in time to the whole second.
/// </summary>
public readonly record struct DateTimeSeconds : IComparable<DateTimeSeconds>
{
    public DateTimeSeconds(DateTime dateTime)
    {
        // Drops the ticks after the last whole second, so 12:00:05.700 becomes 12:00:05.000.
        DateTime = new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
    }

    public DateTime DateTime { get; }

    public static explicit operator DateTimeSeconds(DateTime dateTime) => new(dateTime);

    public static implicit operator DateTime(DateTimeSeconds dateTimeSeconds) => dateTimeSeconds.DateTime;

    public int CompareTo(DateTimeSeconds other) => DateTime.CompareTo(other.DateTime);
}
