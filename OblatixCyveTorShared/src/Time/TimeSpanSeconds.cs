/*
 * A duration in whole seconds that orders by its seconds and converts to and from TimeSpan and
 * int.
 */
namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A length of time in whole seconds.
/// </summary>
public readonly record struct TimeSpanSeconds(long Seconds) : IComparable<TimeSpanSeconds>
{
    public static TimeSpanSeconds Zero => new(0);

    public static TimeSpanSeconds FromSeconds(long seconds) => new(seconds);

    public int CompareTo(TimeSpanSeconds other) => Seconds.CompareTo(other.Seconds);

    public static implicit operator int(TimeSpanSeconds timeSpan) => (int)timeSpan.Seconds;

    /// <summary>
    /// TotalSeconds is cut toward zero: 1.9 s becomes 1 and -1.9 s becomes -1.
    /// </summary>
    public static implicit operator TimeSpanSeconds(TimeSpan timeSpan) => new((long)timeSpan.TotalSeconds);
}
