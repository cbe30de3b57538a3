namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A time of day to the minute, as the minutes since midnight.
/// </summary>
public readonly record struct TimeOnlyMinutes(int TotalMinutes)
{
    public TimeSpan ToTimeSpan() => TimeSpan.FromMinutes(TotalMinutes);
}
