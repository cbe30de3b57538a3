/*
 * Serves the admin UI's role API under ui-api/roles, and every action first asserts the
 * ChangeServerPermissions operation on the current token. Get lists each displayable server-wide
 * role plus a ContentReader and a ContentEditor role per team, each with the usernames holding it.
 * The GET Edit action returns one role's name, every known username and its current members. The
 * POST Edit action turns a newline-separated username list into user ids, creating Windows users
 * when that authentication type is configured. It then passes those ids to the role database for
 * the parsed role key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.AdministrationModel;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Roles;

[Route("ui-api/roles")]
public class RolesController : Controller
{
	readonly IUserDatabase _userDatabase;
	readonly IUserService _userService;
	readonly ServerRoleDatabase _serverRoleDatabase;
	readonly IWindowsUserFinder _windowsUserFinder;
	readonly global::Oblatix.CyveTor.Shared.Teams.TeamDatabase _teamDatabase;
	readonly ResourceService _resourceService;
	readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
	readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
	readonly GlobalAppSettings _globalAppSettings;
	readonly TranslationCache _translationCache;

	public RolesController(
		IUserDatabase userDatabase,
		IUserService userService,
		ServerRoleDatabase serverRoleDatabase,
		IWindowsUserFinder windowsUserFinder,
		global::Oblatix.CyveTor.Shared.Teams.TeamDatabase teamDatabase,
		ResourceService resourceService,
		IAuthorizationTokenAccessor authorizationTokenAccessor,
		IGlobalAppSettingsSnapshot appSettingsSnapshot,
		GlobalAppSettings globalAppSettings,
		TranslationCache translationCache)
	{
		_userDatabase = userDatabase;
		_userService = userService;
		_serverRoleDatabase = serverRoleDatabase;
		_windowsUserFinder = windowsUserFinder;
		_teamDatabase = teamDatabase;
		_resourceService = resourceService;
		_authorizationTokenAccessor = authorizationTokenAccessor;
		_appSettingsSnapshot = appSettingsSnapshot;
		_globalAppSettings = globalAppSettings;
		_translationCache = translationCache;
	}

	/// <summary>
	/// The server-wide Administrator role. The POST Edit action compares parsed keys with this one
	/// through Equals to refuse changes when the user service cannot edit users.
	/// </summary>
	static readonly ResourceRoleKey AdministratorResourceRoleKey =
		new(ResourceKey.Server, ServerRole.Administrator.ServerRoleId);

	[Authorize]
	[HttpGet]
	[Route("")]
	public async Task<object> Get(CancellationToken cancellationToken)
	{
		global::Oblatix.CyveTor.Shared.Security.AuthorizationTokenExtensions.AssertAuthorized(
			_authorizationTokenAccessor.Token, Operation.ChangeServerPermissions);

		// Resource roles for all teams present in the server database + server-wide roles
		var teams = await _teamDatabase.GetAllAsync(cancellationToken);
		// Sorting by team name matters because the later OrderBy is stable: with teams "B" and
		// "A", the ContentReader entry for A still comes before the one for B.
		var teamResourceKeys = teams
			.OrderBy(t => t.Name)
			.Select(t => ResourceKey.Team(t.TeamId))
			.ToArray();
		// Names are fetched for the team keys and the server key, so every key built below can be
		// looked up in resourceNames.
		var resourceNames = await _resourceService.GetResourceNamesAsync(
			teamResourceKeys.Concat([ResourceKey.Server]),
			cancellationToken);

		var settingsSnapshot = _globalAppSettings.GetSnapshot();

		// Only server roles with a DisplayOrder are listed, and each team adds two entries; two
		// teams therefore add four rows after the server roles are chosen. The final sort uses
		// each role's own DisplayOrder.
		var allResourceRoleKeys = Oblatix.CyveTor.Server.Security.ServerRoles.ServerRole.All
			.Where(r => r.DisplayOrder.HasValue)
			.Select(r => new ResourceRoleKey(ResourceKey.Server, r.ServerRoleId))
			.Concat(teamResourceKeys.Select(rk => new ResourceRoleKey(rk, ServerRole.ContentReader.ServerRoleId)))
			.Concat(teamResourceKeys.Select(rk => new ResourceRoleKey(rk, ServerRole.ContentEditor.ServerRoleId)))
			.OrderBy(rrk => ServerRole.Get(rrk.RoleId).DisplayOrder)
			.ToArray();

		var serverRoleMembers = await _serverRoleDatabase.GetServerRoleMembersAsync(cancellationToken);
		var uniqueMemberIds = serverRoleMembers.Select(srm => srm.MemberId).Distinct().ToArray();
		// The user lookup is skipped when no role has members, leaving an empty dictionary keyed
		// by UserId.
		var members = uniqueMemberIds.Length == 0
			? new Dictionary<int, ServerUser>()
			: (await _userDatabase.GetUsersAsync(cancellationToken, uniqueMemberIds))
				.ToDictionary(u => u.UserId);
		var defaultRoleId = settingsSnapshot.GetPermissionsDefaultServerRoleId();
		// Membership rows whose user was not returned are dropped. Grouping is by the full key, so
		// the same role on two teams stays separate, and Distinct avoids listing a user twice.
		var usernamesByServerRole = serverRoleMembers
			.Where(srm => members.ContainsKey(srm.MemberId))
			.GroupBy(srm => srm.ResourceRoleKey)
			.ToDictionary(
				g => g.Key,
				g => g.Select(i => i.MemberId).Distinct().Select(id => members[id].Username).ToArray());

		var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

		// IsDefault matches only the role id, not the resource. If the default is ContentReader,
		// every team's reader row is flagged; other rows get null rather than false. A role with
		// no members gets an empty Users array.
		return new RolesModel
		{
			RoleWithUsers = allResourceRoleKeys
				.Select(r => new RoleModel
				{
					RoleId = r.Format(),
					Name = ResourceRoleHelper.GetResourceRoleName(
						resourceNames.GetValueOrDefault(r.ResourceKey), r.RoleId, translation),
					Users = usernamesByServerRole.GetValueOrDefault(r) ?? [],
					IsDefault = r.RoleId == defaultRoleId ? true : null
				})
				.ToArray()
		};
	}

	[Authorize]
	[HttpGet]
	[Route("edit")]
	public async Task<object> Edit(string roleId, CancellationToken cancellationToken)
	{
		global::Oblatix.CyveTor.Shared.Security.AuthorizationTokenExtensions.AssertAuthorized(
			_authorizationTokenAccessor.Token, Operation.ChangeServerPermissions);

		// Expects the string produced by ResourceRoleKey.Format in Get.
		var resourceRoleKey = ResourceRoleKey.Parse(roleId);

		var resourceNames = await _resourceService.GetResourceNamesAsync([resourceRoleKey.ResourceKey], cancellationToken);
		// Single throws unless exactly one name comes back for the single requested key.
		var resourceName = resourceNames.Values.Single();

		var allUsers = (await _userDatabase.GetAllUsersAsync(cancellationToken))
			.ToDictionary(u => u.UserId);

		var users = await _serverRoleDatabase.GetServerRoleMembersAsync(resourceRoleKey, cancellationToken);
		var groupMembers = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(users), cancellationToken))
			.Select(u => u.Username).ToArray();

		var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);

		return new SaveRoleGetModel()
		{
			Name = ResourceRoleHelper.GetResourceRoleName(resourceName, resourceRoleKey.RoleId, translation),
			AllUsers = allUsers.Values.Select(u => u.Username).Distinct(System.StringComparer.OrdinalIgnoreCase).Order().ToArray(),
			Users = groupMembers
		};
	}

	[Authorize]
	[HttpPost]
	[Route("edit")]
	public async Task<IActionResult> Edit(string roleId, string selectedUsers)
	{
		global::Oblatix.CyveTor.Shared.Security.AuthorizationTokenExtensions.AssertAuthorized(
			_authorizationTokenAccessor.Token, Operation.ChangeServerPermissions);

		var resourceRoleKey = ResourceRoleKey.Parse(roleId);

		// Only the server Administrator key is guarded; team roles and other server roles pass
		// through.
		if (Equals(resourceRoleKey, AdministratorResourceRoleKey) && !_userService.CanEditUsers)
			throw new System.InvalidOperationException("Cannot edit administrator permissions.");

		int[] userIds;
		// A null or empty selection sends an empty id array to SetMembersAsync.
		if (string.IsNullOrEmpty(selectedUsers))
		{
			userIds = [];
		}
		else
		{
			// Blank lines are removed and the set ignores case, so "alice\nAlice\n\nbob" becomes
			// {alice, bob}.
			var parsedUsernames = selectedUsers.SplitIntoLines(System.StringSplitOptions.RemoveEmptyEntries)
				.Distinct(System.StringComparer.OrdinalIgnoreCase).ToHashSet(System.StringComparer.OrdinalIgnoreCase);
			var users = await GetServerUsersAsync(parsedUsernames, CancellationToken.None);
			userIds = users.Select(x => x.UserId).ToArray();
		}

		await _serverRoleDatabase.SetMembersAsync(resourceRoleKey, CancellationToken.None, userIds);

		return Ok();
	}

	private async Task<ServerUser[]> GetServerUsersAsync(IReadOnlySet<string> parsedUsernames, CancellationToken cancellationToken)
	{
		var users = await _userDatabase.GetAllUsersAsync(cancellationToken);
		// Contains uses the set's case-insensitive comparer, so "ALICE" matches a stored "alice".
		// Names with no existing user are dropped here.
		var existingUsers = users.Where(a => parsedUsernames.Contains(a.Username)).ToArray();

		// For any authentication type other than "Windows", unknown names stay dropped and only
		// existing users are returned.
		if (_globalAppSettings.GetSnapshot().AuthenticationType() != "Windows")
			return existingUsers;

		// On a Windows host, the remaining unknown names are resolved through the Windows user
		// finder, and names it cannot find are discarded. On other hosts no new users are created.
		var usersSources = OperatingSystem.IsWindows()
			? parsedUsernames.Except(existingUsers.Select(x => x.Username).Distinct(), System.StringComparer.OrdinalIgnoreCase)
				.Select(_windowsUserFinder.Find).Where(u => u != null).Cast<IUserSource>().ToArray()
			: Array.Empty<IUserSource>();

		var newUsers = await _userService.GetOrCreateUsersAsync(usersSources, CancellationToken.None);
		return existingUsers.Union(newUsers).ToArray();
	}
}

/// <summary>
/// Response shape of Get: one RoleModel per listed role key.
/// </summary>
public class RolesModel
{
	public RoleModel[] RoleWithUsers { get; set; }
}

/// <summary>
/// Response shape of the GET Edit action: the role's display name, all usernames for choosing from,
/// and the current members.
/// </summary>
public class SaveRoleGetModel
{
	public string Name { get; set; }
	public string[] AllUsers { get; set; }
	public string[] Users { get; set; }
}
