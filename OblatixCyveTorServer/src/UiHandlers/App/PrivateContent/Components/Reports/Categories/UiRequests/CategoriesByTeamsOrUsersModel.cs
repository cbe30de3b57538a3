using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// The time of a user or a team (Id the user's or the team's) in each category, in the order of
/// the report's categories.
/// </summary>
public record CategoriesByTeamsOrUsersModel(int Id, string Name, TimeSpanSeconds[] TotalTimes)
{
  /// <summary>
  /// Each user's time in each of the categories, by name.
  /// </summary>
  public static IEnumerable<GroupTotals> GetUserCategories(IReadOnlyDictionary<int, ActiveUser> userById, int[] categoryIds, UserHourGroupTime<int>[] times) =>
    times.GetUserTotals(userById, categoryIds);

  public static IEnumerable<CategoriesByTeamsOrUsersModel> CreateByUser(IEnumerable<GroupTotals> userCategories) => userCategories.Select(Create);

  /// <summary>
  /// Each team with members among the users, its members' times added up.
  /// </summary>
  public static IEnumerable<CategoriesByTeamsOrUsersModel> CreateByTeam(IEnumerable<GroupTotals> userCategories, IReadOnlyDictionary<int, Team> teamById) =>
    userCategories.GetTeamTotals(teamById).Select(Create);

  private static CategoriesByTeamsOrUsersModel Create(GroupTotals totals) => new(totals.Id, totals.Name, totals.TotalTimes);
}
