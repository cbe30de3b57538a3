namespace Oblatix.CyveTor.Shared.Time;

public static class DateTimeHourExtensions
{
    /// <summary>
    /// start..end (clock times) cut at the starts of clock hours, each piece with its day (beginning
    /// dayStartShift after midnight), its hour and its length; pieces on other days of the week
    /// than daysOfWeek, or in other hours than hoursOfDay, are left out (none left out for what is
    /// not given).
    /// </summary>
    public static IEnumerable<(DateOnly Date, TimeOnlyHours Hour, TimeSpan Length)> GetHourPieces(this DateTime start, DateTime end, TimeSpan dayStartShift,
        IEnumerable<DayOfWeek>? daysOfWeek, TimeOnlyHoursInterval? hoursOfDay)
    {
        for (var pieceStart = start; pieceStart < end;)
        {
            var hourEnd = pieceStart.Date.AddHours(pieceStart.Hour + 1);
            var pieceEnd = hourEnd < end ? hourEnd : end;
            var (date, hour) = (DateOnly.FromDateTime(pieceStart - dayStartShift), new TimeOnlyHours(pieceStart.Hour));
            if (daysOfWeek?.Contains(date.DayOfWeek) != false && hoursOfDay?.Contains(hour) != false)
            {
                yield return (date, hour, pieceEnd - pieceStart);
            }

            pieceStart = pieceEnd;
        }
    }
}
