using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// The hours of the day from the day start on (past 24 after midnight), and for each category in
/// the chart's order its hours of time in each of them.
/// </summary>
public record CategoriesByHourModel(int[] DisplayHours, CategoriesByHourChartModel[] ChartData)
{
  /// <summary>
  /// chartCategoryDisplayOrder holds positions in categories.
  /// </summary>
  public static CategoriesByHourModel Create(CategoryModel[] categories, int[] chartCategoryDisplayOrder, UserHourGroupTime<int>[] times, DayStartShift dayStartShift)
  {
    var timeByCategoryAndHour = times.GroupBy(t => (t.GroupId, t.Hour)).ToDictionary(g => g.Key, g => g.Sum(t => t.TotalTime));
    return new CategoriesByHourModel(
      Enumerable.Range(0, 24).Select(h => dayStartShift.Hours + h).ToArray(),
      chartCategoryDisplayOrder.Select(i => categories[i]).Select(c => new CategoriesByHourChartModel(c.Name, c.Color,
        dayStartShift.GetHours().Select(h => (decimal)timeByCategoryAndHour.GetValueOrDefault((c.Id, new TimeOnlyHours(h.Hour))).TotalHours).ToArray())).ToArray());
  }
}

public record CategoriesByHourChartModel(string Name, string Color, decimal[] TotalHours);
