namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// The hours of the day from Start up to End.
/// </summary>
public readonly record struct TimeOnlyHoursInterval(TimeOnlyHours Start, TimeOnlyHours End);
