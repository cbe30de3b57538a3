/*
 * Selects a date range, timelines by predicate, allowed weekdays and hours of the day.
 */
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

public record UserHourGroupTimeQuery(
    DateOnly From,
    DateOnly To,
    Func<Timeline, bool> TimelineFilter,
    IReadOnlySet<DayOfWeek> DaysOfWeek,
    TimeOnlyHoursInterval HoursOfDay);
