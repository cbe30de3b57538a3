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

    public static implicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift.Shift;

    /// <summary>
    /// The whole hours of the shift.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int Hours => (int)Shift.TotalHours;

    /// <summary>
    /// The starts of the day's 24 clock hours, from the hour the day starts in on.
    /// </summary>
    public IEnumerable<TimeOnly> GetHours()
    {
        var first = Hours;
        return Enumerable.Range(0, 24).Select(h => new TimeOnly((first + h) % 24, 0));
    }
}
