/*
 * Gives the input positions of category ids ordered by descending total time, so callers can
 * reorder parallel per-category data by index.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

public static class CategoryEnumerableExtensions
{
  public static IEnumerable<int> GetOrderByTotalTimeDescending(
    this IEnumerable<int> categoryIds, IEnumerable<UserHourGroupTime<int>> times)
  {
    // Maps each category id to its index in the input, so a repeated id makes ToDictionary throw.
    var categoryIndexById = categoryIds.Select(KeyValuePair.Create).ToDictionary();

    var sortedByTotalTimeCategoryIds = times.TotalTimeByCategoryId()
      .OrderByDescending(ct => ct.Item2)
      .ThenBy(ct => ct.Item1)
      .Select(ct => ct.Item1);

    // Add by sorted categoryIds (only existing in CategoryIds) 
    foreach (var categoryId in sortedByTotalTimeCategoryIds)
    {
      // Remove yields each index once and skips times for ids not in the input. For ids [5,3,9]
      // where 3 and 9 each have 100 seconds, this yields 1 and then 2 (ties go by id), and 5
      // follows as 0.
      if (categoryIndexById.Remove(categoryId, out var categoryIndex))
        yield return categoryIndex;
    }

    // Add remaining categories (that with 0 total time)
    foreach (var categoryIndex in categoryIndexById.OrderBy(kv => kv.Key).Select(kv => kv.Value))
      yield return categoryIndex;
  }
}
