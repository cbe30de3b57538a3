/*
 * Builds the categories report. The source data reader supplies the category times, a translation
 * and a timeline filter. The filter narrows the active-user query over the request's date range.
 * Users and teams are indexed by id, and category models are built from the settings snapshot. The
 * shared time data then feeds the hourly, per-user and per-team breakdowns.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

public class GetCategoriesReportRequestHandler(
  CategoriesRequestSourceDataReader sourceDataReader,
  TeamDatabase teamDatabase,
  GlobalAppSettings globalAppSettings,
  ActiveUserReader activeUserReader)
  : IRequestHandler<GetCategoriesReportRequest, GetCategoriesReportResponse>
{
  public async Task<GetCategoriesReportResponse> Handle(
    GetCategoriesReportRequest request,
    CancellationToken cancellationToken)
  {
    var snapshot = globalAppSettings.GetSnapshot();
    // This read must come first because its timeline filter is passed to the active-user query
    // below.
    var (times, translation, timelineFilter) = await sourceDataReader.GetAsync(request, cancellationToken).ConfigureAwait(false);
    var userById = await activeUserReader
      .GetActiveUsersAsync(
        new ActiveUserQuery(request.From, request.To, null, timelineFilter),
        cancellationToken)
      .ToDictionaryAsync(u => u.UserId, cancellationToken: cancellationToken)
      .ConfigureAwait(false);
    var teams = await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
    // Enumerable.ToDictionary throws if two teams share a TeamId.
    var teamById = teams.ToDictionary(t => t.TeamId);
    var categories = snapshot.GetReportCategories(translation)
      .OrderBy(c => c.Name)
      .Select(CategoryModel.Create).ToArray();
    // The chart order ranks category ids by total time, largest first, independent of the
    // name-sorted category list.
    var chartCategoryDisplayOrder = categories.Select(c => c.Id).GetOrderByTotalTimeDescending(times).ToArray();
    // Hourly buckets use the day-start shift from the same settings snapshot.
    var categoriesByHour = CategoriesByHourModel.Create(categories, chartCategoryDisplayOrder, times, DayStartShiftExtensions.GetDayStartShift(snapshot));
    // Per-user category times are computed once and reused by both the user and team breakdowns
    // below.
    var userCategories = CategoriesByTeamsOrUsersModel.GetUserCategories(
        userById,
        categories.Select(c => c.Id).ToArray(),
        times)
      .ToArray();
    var categoriesByUser = CategoriesByTeamsOrUsersModel.CreateByUser(userCategories).ToArray();
    var categoriesByTeam = CategoriesByTeamsOrUsersModel.CreateByTeam(userCategories, teamById).ToArray();
    return new GetCategoriesReportResponse(categories, categoriesByHour, chartCategoryDisplayOrder, categoriesByUser, categoriesByTeam);
  }
}
