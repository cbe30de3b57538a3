namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// How long after midnight a working day starts (a day that starts at 04:00 takes the night's
/// work into the day before).
/// </summary>
public readonly record struct DayStartShift(TimeSpan Shift)
{
    public DayStartShift(sbyte hours) : this(TimeSpan.FromHours(hours))
    {
    }

    public int Hours => Shift.Hours;

    public static implicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift.Shift;
}
