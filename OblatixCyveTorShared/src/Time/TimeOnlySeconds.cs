namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A time of day to the second, as the seconds since midnight.
/// </summary>
public readonly record struct TimeOnlySeconds(int TotalSeconds)
{
    public static TimeOnlySeconds Parse(string value, IFormatProvider? provider) => (TimeOnlySeconds)TimeOnly.Parse(value, provider);

    public static explicit operator TimeOnlySeconds(TimeOnly time) => new((int)(time.Ticks / TimeSpan.TicksPerSecond));

    public TimeSpan ToTimeSpan() => TimeSpan.FromSeconds(TotalSeconds);

    public TimeSpanSeconds ToTimeSpanSeconds() => new(TotalSeconds);
}
