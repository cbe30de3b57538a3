namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// How a duration is written: as hours and minutes (27:05) or as decimal hours (27.08, with the
/// decimal separator given).
/// </summary>
public record FormatTimeSpanOptions(string DecimalSeparator, TimeSpanFormat Format);
