using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// A period (From..To, both included) with the time of each category, in the order of the
/// report's categories.
/// </summary>
public record CategoriesByTimeRowModel(DateOnly From, DateOnly To, TimeSpanSeconds[] TotalTimes)
{
  public static CategoriesByTimeRowModel Create(CategoriesByTimeRow row) => new(row.From, row.To, row.TotalTimes);
}
