using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// The productive and unproductive time of a user or a team (Id the user's or the team's).
/// </summary>
public record ProductivityByTeamsOrUsersModel(int Id, string Name, TimeSpanSeconds ProductiveTime, TimeSpanSeconds UnproductiveTime)
{
    /// <summary>
    /// Each user's productive and unproductive time, by name.
    /// </summary>
    public static IEnumerable<GroupTotals> GetUserProductivity(IReadOnlyDictionary<int, ActiveUser> userById, UserHourGroupTime<ProductivityType>[] times) =>
        times.GetUserTotals(userById, [ProductivityType.Productive, ProductivityType.Unproductive]);

    public static IEnumerable<ProductivityByTeamsOrUsersModel> CreateByUser(IEnumerable<GroupTotals> userProductivity) => userProductivity.Select(Create);

    /// <summary>
    /// Each team with members among the users, its members' times added up.
    /// </summary>
    public static IEnumerable<ProductivityByTeamsOrUsersModel> CreateByTeam(IEnumerable<GroupTotals> userProductivity, IReadOnlyDictionary<int, Team> teamById) =>
        userProductivity.GetTeamTotals(teamById).Select(Create);

    private static ProductivityByTeamsOrUsersModel Create(GroupTotals totals) => new(totals.Id, totals.Name, totals.TotalTimes[0], totals.TotalTimes[1]);
}
