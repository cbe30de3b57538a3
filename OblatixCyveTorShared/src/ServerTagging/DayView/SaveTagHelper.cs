using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.ServerTagging.DayView;

public static class SaveTagHelper
{
    /// <summary>
    /// The times to tag: start..end, or with eachDay the same hours on each day from start's day
    /// to end's (past midnight when they end earlier in the day than they start), with
    /// onlyWeekdays but Saturdays and Sundays.
    /// </summary>
    public static IEnumerable<Interval<DateTimeSeconds>> GetTagTimeIntervals(DateTime start, DateTime end, bool eachDay, bool onlyWeekdays)
    {
        if (!eachDay)
        {
            return [Interval.Create((DateTimeSeconds)start, (DateTimeSeconds)end)];
        }

        var length = (end.TimeOfDay - start.TimeOfDay).Ticks > 0 ? end.TimeOfDay - start.TimeOfDay : end.TimeOfDay - start.TimeOfDay + TimeSpan.FromDays(1);
        var lastDay = DateOnly.FromDateTime(end.TimeOfDay > start.TimeOfDay ? end : end.AddDays(-1));
        return DateOnly.FromDateTime(start).Through(lastDay)
            .Where(d => !onlyWeekdays || !d.IsWeekend())
            .Select(d => d.ToDateTime(TimeOnly.FromTimeSpan(start.TimeOfDay)))
            .Select(s => Interval.Create((DateTimeSeconds)s, (DateTimeSeconds)(s + length)));
    }
}
