/*
 * Builds the main productivity report. The source reader supplies the time data, a translation and
 * an allowed-applications filter, and then the active users for the same range and filter are
 * loaded along with all teams. The hourly chart, the per-user and per-team rows and the header are
 * each derived from the same time data, and the per-team rows reuse the per-user results.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

public class GetProductivityRequestHandler : IRequestHandler<GetProductivityRequest, GetProductivityResponse>
{
    private readonly ProductivityRequestSourceDataReader _sourceDataReader;
    private readonly TeamDatabase _teamDatabase;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ActiveUserReader _activeUserReader;

    public GetProductivityRequestHandler(
        ProductivityRequestSourceDataReader sourceDataReader,
        TeamDatabase teamDatabase,
        GlobalAppSettings globalAppSettings,
        ActiveUserReader activeUserReader)
    {
        _sourceDataReader = sourceDataReader;
        _teamDatabase = teamDatabase;
        _globalAppSettings = globalAppSettings;
        _activeUserReader = activeUserReader;
    }

    public async Task<GetProductivityResponse> Handle(GetProductivityRequest request, CancellationToken cancellationToken)
    {
        // The settings snapshot is read up front, and only its day-start shift is used, passed to
        // the hourly breakdown.
        var snapshot = _globalAppSettings.GetSnapshot();
        var (times, translation, restrictToAllowedApplicationsFilter) = await _sourceDataReader.GetAsync(request, cancellationToken).ConfigureAwait(false);
        // Active users are queried with the filter returned by the source reader, so the user set
        // matches the times. They are keyed by UserId for the per-user lookup.
        var userById = await _activeUserReader.GetActiveUsersAsync(new ActiveUserQuery(request.From, request.To, RestrictToAllowedApplicationsFilter: restrictToAllowedApplicationsFilter), cancellationToken).ToDictionaryAsync(u => u.UserId, cancellationToken: cancellationToken).ConfigureAwait(false);
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Teams are keyed by TeamId for per-team grouping, and ToDictionary throws if two teams
        // share an id.
        var teamsByTeamId = teams.ToDictionary(t => t.TeamId);

        var productivityTypeNames = ProductivityTypeNames.Get(translation).ToArray();

        var productivityByHour = ProductivityByHourModel.Create(productivityTypeNames, times, snapshot.GetDayStartShift());
        // This list is materialized once, so the per-user and per-team builders both read the same
        // computed list instead of re-enumerating it.
        var userProductivity = ProductivityByTeamsOrUsersModel.GetUserProductivity(userById, times).ToArray();
        var productivityByUsers = ProductivityByTeamsOrUsersModel.CreateByUser(userProductivity).ToArray();
        var productivityByTeams = ProductivityByTeamsOrUsersModel.CreateByTeam(userProductivity, teamsByTeamId).ToArray();
        var productivityHeader = ProductivityHeaderModel.Create(times);

        return new GetProductivityResponse(productivityByHour, productivityByUsers, productivityByTeams, productivityHeader);
    }
}
