/*
 * Loads category report source data for a UI request. It turns each user id string into a
 * TeamMember user id and passes the dates, team, weekday and hour filters to
 * CategoriesSourceDataService.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

public class CategoriesRequestSourceDataReader(CategoriesSourceDataService categoriesSourceDataService)
{
  private readonly CategoriesSourceDataService _categoriesSourceDataService = categoriesSourceDataService;

  public async Task<CategoriesSourceData> GetAsync(ICategoriesRequest request,
    CancellationToken cancellationToken = default)
  {
    // Returns the service result unchanged and passes the cancellation token straight through.
    return await _categoriesSourceDataService.GetAsync(
      request.From,
      request.To,
      request.UserIds.Select(u => TeamMember.Parse(u).UserId).ToArray(),
      request.TeamId,
      request.DaysOfWeek,
      request.HoursOfDay,
      cancellationToken).ConfigureAwait(false);
  }
}
