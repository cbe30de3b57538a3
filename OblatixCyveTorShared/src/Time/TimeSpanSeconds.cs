namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A length of time in whole seconds.
/// </summary>
public readonly record struct TimeSpanSeconds(long Seconds);
