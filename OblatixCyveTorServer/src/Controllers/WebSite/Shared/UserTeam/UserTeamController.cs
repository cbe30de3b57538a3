/*
 * Serves the user and team lists for analytics pages, scoped by the caller's rights. Get takes one
 * of three branches. Callers granted ViewAnyTimeline globally see every team and every user with
 * an active timeline. Callers holding it only for some teams see those teams, plus users who are
 * their members or the caller. Everyone else sees only themselves and no teams. Every branch runs
 * its users through GetUserTeamModelsAsync, which drops disabled users and attaches visible
 * devices, and sorts users and teams by name.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Identity;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.TimeLine;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.UserTeam;

[Route("ui-api/analytics/userTeam")]
public class UserTeamController : Controller
{
	private readonly CommonReportingQueries _commonReportingQueries;
	private readonly TeamDatabase _teamDatabase;
	private readonly IUserAccessor _userAccessor;
	private readonly ServerTagTimelineService _serverTagTimelineService;
	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
	private readonly GlobalAppSettings _globalAppSettings;
	private readonly TimelinesViewHelper _timelinesViewHelper;

	public UserTeamController(CommonReportingQueries commonReportingQueries, TeamDatabase teamDatabase,
		IUserAccessor userAccessor, ServerTagTimelineService serverTagTimelineService,
		IAuthorizationTokenAccessor authorizationTokenAccessor,
		GlobalAppSettings globalAppSettings,
		TimelinesViewHelper timelinesViewHelper)
	{
		_commonReportingQueries = commonReportingQueries;
		_teamDatabase = teamDatabase;
		_userAccessor = userAccessor;
		_serverTagTimelineService = serverTagTimelineService;
		_authorizationTokenAccessor = authorizationTokenAccessor;
		_globalAppSettings = globalAppSettings;
		_timelinesViewHelper = timelinesViewHelper;
	}

	[HttpGet("")]
	[Authorize]
	public async Task<object> Get()
	{
		// With global permission, all teams and all users with active timelines are returned
		// unfiltered.
		if (_authorizationTokenAccessor.Token!.IsAuthorized(Operation.ViewAnyTimeline))
		{
			var teams = (await _teamDatabase.GetAllAsync()).Select(t =>
				new TeamViewModel { TeamId = t.TeamId.ToString(), Name = t.Name }).OrderBy(x => x.Name).ToArray();
			var serverUsers = await _commonReportingQueries.GetAllUsersWithActiveTimelinesAsync();
			var users = (await GetUserTeamModelsAsync(serverUsers)).OrderBy(x => x.Name).ToArray();
			return new UserTeamModel
			{
				Users = users,
				Teams = teams
			};
		}

		// These are the teams where the caller holds ViewAnyTimeline; the list is empty when there
		// are none.
		var teamIds = _authorizationTokenAccessor.Token.GetAuthorizedTeamIds(Operation.ViewAnyTimeline);
		if (teamIds.Any())
		{
			//allow showing any timeline if user belongs to team with authorization
			var teamsAll = await _teamDatabase.GetAllAsync();
			var teamsAllowed = teamsAll.Where(t => teamIds.Any(ti => ti == t.TeamId)).ToArray();
			var teams = teamsAllowed.Select(t => new TeamViewModel { TeamId = t.TeamId.ToString(), Name = t.Name })
				.OrderBy(x => x.Name).ToArray();
			var members = teamsAllowed.SelectMany(t => t.Members).Distinct().ToArray();
			var serverUsers = await _commonReportingQueries.GetAllUsersWithActiveTimelinesAsync();
			// A user passes if any allowed team member has that id, or if it is the caller. Any
			// only evaluates that second test when at least one member exists.
			var serverUsersFilteredToTeamMembership = serverUsers.Where(u =>
				members.Any(m => m.UserId == u.UserId || u.UserId == _userAccessor.User.UserId));
			var users = (await GetUserTeamModelsAsync(serverUsersFilteredToTeamMembership)).OrderBy(x => x.Name)
				.ToArray();
			return new UserTeamModel
			{
				Users = users,
				Teams = teams
			};
		}

		// In the fallback, only the caller's own user is returned, with an empty team list.
		var serverUsersFilteredByOwnerUserId =
			(await _commonReportingQueries.GetAllUsersWithActiveTimelinesAsync())
			.Where(u => u.UserId == _userAccessor.User.UserId);
		var usersFiltered = (await GetUserTeamModelsAsync(serverUsersFilteredByOwnerUserId)).OrderBy(x => x.Name)
			.ToArray();
		return new UserTeamModel
		{
			Users = usersFiltered,
			Teams = []
		};
	}

	/// <summary>
	/// Loads all devices once. For each enabled user it keeps devices holding a timeline owned by
	/// that user that the caller may see: the caller's own timelines, or ones that are not private.
	/// </summary>
	private async Task<UserViewModel[]> GetUserTeamModelsAsync(IEnumerable<CommonReportUser> serverUsers,
		CancellationToken cancellationToken = default)
	{
		var sources = await _commonReportingQueries.GetDevicesAsync(null, cancellationToken);
		var deviceInfo = _globalAppSettings.GetSnapshot().GetCurrentSystemEnvironment();
		var users = serverUsers
			.Where(u => u.Status != ServerUserStatus.Disabled)
			.Select(u =>
			{
				var devices = sources
					.Where(s => s.Timelines.Any(t => t.Owner.UserId == u.UserId && (t.Owner.UserId == _userAccessor.User.UserId || !t.IsPrivate)))
					.Select(s => new DeviceModel
					{
						Id = s.Timelines.First().EnvironmentId,
						Name = _timelinesViewHelper.GetDeviceName(s.Timelines.First().EnvironmentId,
							deviceInfo.EnvironmentId, () => s.DeviceName),
						IsServerTagTimeline = s.Timelines.Any(t => _serverTagTimelineService.IsServerTagTimeline(
							t.EnvironmentId, t.SchemaName,
							deviceInfo.EnvironmentId))
					})
					.OrderBy(w => w.IsServerTagTimeline)
					.ThenBy(x => x.Name).ToArray();
				return new UserViewModel
				{
					UserId = u.UserId.ToString(),
					Name = u.DisplayName,
					Devices = devices.Length > 1 ? devices : []
				};
			})
			.ToArray();
		return users;
	}
}
