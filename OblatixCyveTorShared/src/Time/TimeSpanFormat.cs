namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// How durations are shown: as hours and minutes (1:30) or as decimal hours (1.5).
/// </summary>
public enum TimeSpanFormat
{
    HoursAndMinutes,
    Decimal
}
