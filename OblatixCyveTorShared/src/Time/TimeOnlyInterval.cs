namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A part of the day, from Start to End.
/// </summary>
public readonly record struct TimeOnlyInterval(TimeOnly Start, TimeOnly End);
