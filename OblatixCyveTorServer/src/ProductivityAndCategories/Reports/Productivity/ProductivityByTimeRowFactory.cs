/*
 * Sums productive and unproductive time into one row per report period.
 */
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;

/// <summary>
/// A period of a productivity report with its productive and unproductive time.
/// </summary>
public record ProductivityByTimeRow(DateOnly From, DateOnly To, TimeSpanSeconds ProductiveTime, TimeSpanSeconds UnproductiveTime);

public static class ProductivityByTimeRowFactory
{
    /// <summary>
    /// The order of the group array fixes TotalTimes, with index 0 productive and 1 unproductive,
    /// so Ignore is not summed. Periods come from GroupByTime.GetPeriods over from..to with
    /// firstDayOfWeek and daysOfWeek.
    /// </summary>
    public static IEnumerable<ProductivityByTimeRow> CreateProductivityByTimeRows(UserHourGroupTime<ProductivityType>[] times, DateOnly from, DateOnly to, GroupByTime groupByTime,
        DayOfWeek firstDayOfWeek, IReadOnlySet<DayOfWeek>? daysOfWeek) =>
        times.GetPeriodTotals([ProductivityType.Productive, ProductivityType.Unproductive], from, to, groupByTime, firstDayOfWeek, daysOfWeek)
            .Select(p => new ProductivityByTimeRow(p.From, p.To, p.TotalTimes[0], p.TotalTimes[1]));
}
