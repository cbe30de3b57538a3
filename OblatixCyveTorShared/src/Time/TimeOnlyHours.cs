namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// An hour of the day (0 to 23).
/// </summary>
public readonly record struct TimeOnlyHours(int Hours);
