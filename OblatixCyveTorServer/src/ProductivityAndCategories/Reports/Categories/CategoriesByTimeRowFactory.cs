using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;

/// <summary>
/// A period of a categories report with the time of each category, in the order of the categories.
/// </summary>
public record CategoriesByTimeRow(DateOnly From, DateOnly To, TimeSpanSeconds[] TotalTimes);

public class CategoriesByTimeRowFactory(Category[] categories)
{
  public IEnumerable<CategoriesByTimeRow> CreateCategoriesByTimeRows(UserHourGroupTime<int>[] times, DateOnly from, DateOnly to, GroupByTime groupByTime,
    DayOfWeek firstDayOfWeek, IReadOnlySet<DayOfWeek>? daysOfWeek) =>
    times.GetPeriodTotals(categories.Select(c => c.Id).ToArray(), from, to, groupByTime, firstDayOfWeek, daysOfWeek)
      .Select(p => new CategoriesByTimeRow(p.From, p.To, p.TotalTimes));
}
