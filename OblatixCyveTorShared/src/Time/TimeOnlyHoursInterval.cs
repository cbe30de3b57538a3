namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// The hours of the day from Start up to End.
/// </summary>
public readonly record struct TimeOnlyHoursInterval(TimeOnlyHours Start, TimeOnlyHours End)
{
    /// <summary>
    /// Whether the hour lies in the interval; one whose End is before its Start runs over midnight.
    /// </summary>
    public bool Contains(TimeOnlyHours hour) =>
        Start.Hours <= End.Hours ? Start.Hours <= hour.Hours && hour.Hours < End.Hours : hour.Hours >= Start.Hours || hour.Hours < End.Hours;
}
