/*
 * Answers authorization questions for users from a shared cache of per-user operations and
 * resource ids. It builds tokens, filters user lists down to those allowed an operation, and
 * checks a token against a target user. Each method that reads the cache first refreshes it when
 * the cache is older than one minute. A token that holds the operation outright covers every user.
 * A token that only has team-scoped grants covers just the members of those teams whose membership
 * has no environment id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class AuthorizationReader
{
	private readonly AuthorizerCache _authorizerCache;
	private readonly TeamDatabase _teamDatabase;
	private readonly IUserDatabase _userDatabase;

	public AuthorizationReader(AuthorizerCache authorizerCache, TeamDatabase teamDatabase, IUserDatabase userDatabase)
	{
		_authorizerCache = authorizerCache;
		_teamDatabase = teamDatabase;
		_userDatabase = userDatabase;
	}

	public async Task<AuthorizationToken> CreateAuthorizationTokenAsync(AuthorizationUser? user, CancellationToken cancellationToken = default)
	{
		using var _ = Profiler.Task(nameof(AuthorizationReader) + ".CreateAuthorizationToken");

		// A null user yields AuthorizationToken.NotSet without refreshing or reading the cache;
		// otherwise both cache lookups receive the user id and archived flag.
		if (user == null)
		{
			return AuthorizationToken.NotSet;
		}

		await _authorizerCache.RefreshIfStaleAsync(AuthorizerCacheMaxAge, cancellationToken).ConfigureAwait(false);

		var operations = _authorizerCache.GetAuthorizedOperations(user.UserId, user.IsArchived);
		var authorizedResourceIds = _authorizerCache.GetAuthorizedResourceIds(user.UserId, user.IsArchived);

		return new AuthorizationToken(operations, authorizedResourceIds);
	}

	public Task<ServerUser[]> GetAuthorizedUsersAsync(ResourceKey resourceKey, Operation operation, ServerUser[] users,
		CancellationToken cancellationToken = default)
	{
		return GetAuthorizedUsersAsync([resourceKey], operation, users, cancellationToken);
	}

	/// <summary>
	/// A user is kept when, for at least one key, the cache's operation map for that user has an
	/// entry containing the operation; an empty key list therefore keeps nobody.
	/// </summary>
	public async Task<ServerUser[]> GetAuthorizedUsersAsync(IReadOnlyList<ResourceKey> resourceKeys, Operation operation, ServerUser[] users, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task(nameof(AuthorizationReader) + ".GetAuthorizedUserIds");

		// Returns the input array itself and skips the cache refresh.
		if (!users.Any())
		{
			return users;
		}

		await _authorizerCache.RefreshIfStaleAsync(AuthorizerCacheMaxAge, cancellationToken).ConfigureAwait(false);
		return users.Where(u => resourceKeys.Any(resourceKey =>
			this._authorizerCache.GetAuthorizedOperations(u.UserId, u.ActiveStatus == ServerUser.EActiveStatus.Archived).TryGetValue(resourceKey, out var operations) &&
			operations.Contains(operation))).ToArray();
	}

	/// <summary>
	/// Throws SecurityException naming the target user id and operation when IsAuthorizedAsync
	/// returns false.
	/// </summary>
	public async Task AssertAuthorizedAsync(AuthorizationToken token, int? targetUserId, Operation operation, CancellationToken cancellationToken = default)
	{
		var authorized = await IsAuthorizedAsync(token, targetUserId, operation, cancellationToken).ConfigureAwait(false);
		if (!authorized)
		{
			throw new SecurityException($"Unauthorized operation for user {targetUserId}: {operation}");
		}
	}

	public async Task<bool> IsAuthorizedAsync(AuthorizationToken token, int? targetUserId, Operation operation, CancellationToken cancellationToken = default)
	{
		using var _ = Profiler.Task(nameof(AuthorizationReader) + "." + nameof(IsAuthorizedAsync));

		// When the token grants the operation directly, no team lookup is needed.
		if (token.IsAuthorized(operation))
		{
			return true;
		}

		// Otherwise the decision rests on the teams the token lists for this operation. Example:
		// the token lists team 5, and user 12 is in team 5 with a null EnvironmentId, so the
		// result is true. With an environment id on that membership, the result is false. A null
		// target only needs one listed team to exist in the database.
		var authorizedTeamIds = token.GetAuthorizedTeamIds(operation);
		if (!authorizedTeamIds.Any())
		{
			return false;
		}

		var allTeams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
		return allTeams.Any(t => authorizedTeamIds.Contains(t.TeamId) &&
			(targetUserId == null || t.Members.Any(m => m.UserId == targetUserId && m.EnvironmentId == null)));
	}

	/// <summary>
	/// Shared by every cache read in this class; an older cache is refreshed before use.
	/// </summary>
	private static readonly TimeSpan AuthorizerCacheMaxAge = TimeSpan.FromMinutes(1);

	public async Task<ServerUser[]> GetTargetUsersForOperationAsync(AuthorizationUser user, Operation operation, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task(nameof(AuthorizationReader) + "." + nameof(GetTargetUsersForOperationAsync) + " (all users)");

		// Archived users are excluded from the candidate list.
		var allUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
		return await GetTargetUsersForOperationAsync(user, operation, allUsers, cancellationToken);
	}

	public async Task<ServerUser[]> GetTargetUsersForOperationAsync(AuthorizationUser user, Operation operation, ServerUser[] users, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task(nameof(AuthorizationReader) + "." + nameof(GetTargetUsersForOperationAsync));

		if (!users.Any())
		{
			return users;
		}

		var token = await CreateAuthorizationTokenAsync(user, cancellationToken).ConfigureAwait(false);

		// Holding the operation outright makes every supplied user a target.
		var operations = token.GetAuthorizedOperations();
		if (operations.Contains(operation))
		{
			return users;
		}

		// Without team-scoped ids for this operation, a new empty array is returned.
		var authorizedResourceIds = token.GetAuthorizedResourceIds(new ResourceTypeOperation(ResourceType.Team, operation));
		if (!authorizedResourceIds.Any())
		{
			return [];
		}

		// The team resource ids are parsed as integers, and int.Parse throws FormatException on a
		// non-numeric id. Example: "3" and "7" become {3, 7}.
		var authorizedTeamIds = authorizedResourceIds
			.Select(int.Parse)
			.ToHashSet();

		var allTeams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
		// Memberships with an environment id are ignored, matching the rule used in
		// IsAuthorizedAsync.
		var teamMemberIds = allTeams
			.Where(t => authorizedTeamIds.Contains(t.TeamId))
			.SelectMany(t => t.Members.Where(tm => tm.EnvironmentId == null).Select(m => m.UserId))
			.ToHashSet();
		return users.Where(u => teamMemberIds.Contains(u.UserId)).ToArray();
	}
}
