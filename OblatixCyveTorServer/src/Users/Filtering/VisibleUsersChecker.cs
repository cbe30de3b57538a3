using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users.Filtering;

/// <summary>
/// Limits user lists to what the current user may see, based on team rights for membership editing.
/// </summary>
public class VisibleUsersChecker
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IUserAccessor _userAccessor;
    private readonly IUserDatabase _userDatabase;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly TeamMembersChecker _teamMembersChecker;

    public VisibleUsersChecker(
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IUserAccessor userAccessor,
        IUserDatabase userDatabase,
        IMultitenancySettings multitenancySettings,
        TeamMembersChecker teamMembersChecker)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userAccessor = userAccessor;
        _userDatabase = userDatabase;
        _multitenancySettings = multitenancySettings;
        _teamMembersChecker = teamMembersChecker;
    }

    /// <summary>
    /// Returns all users visible to the current user.
    /// If the current user lacks GodMode privileges, filtering is applied to hide users they shouldn't see.
    /// </summary>
    public async Task<ServerUser[]> GetAllUsersVisibleToCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        return await GetUsersVisibleToCurrentUserAsync(null, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the specified users if the current user has permission to both view and modify them. 
    /// If the current user lacks GodMode privileges, filtering is applied to hide users they shouldn't see.
    /// </summary>
    public async Task<ServerUser[]> GetUsersVisibleToCurrentUserAsync(
        int[]? userIdsToCheck,
        CancellationToken cancellationToken = default)
    {
        // An empty id array returns nothing, while null means all users; the two must stay
        // distinct.
        if (userIdsToCheck?.Length == 0)
        {
            return Array.Empty<ServerUser>();
        }

        // With multitenancy on, users see only themselves, whatever their rights.
        if (_multitenancySettings.Enabled)
        {
            return userIdsToCheck == null || userIdsToCheck.Contains(_userAccessor.User.UserId)
                ? [_userAccessor.User]
                : Array.Empty<ServerUser>();
        }

        // Asking only for oneself skips the database and rights checks.
        if (userIdsToCheck?.Length == 1 && userIdsToCheck[0] == _userAccessor.User.UserId)
        {
            return new[] { _userAccessor.User };
        }

        var users = userIdsToCheck == null
            ? await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)
            : await _userDatabase.GetUsersAsync(cancellationToken, userIdsToCheck).ConfigureAwait(false);

        // The right to edit user membership counts as full visibility.
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.UserMembership_Edit))
        {
            // We have god mode, return all requested users
            return users;
        }

        // Without that right, only team members over whom the current user holds membership
        // editing rights are visible.
        var visibleUsers = await _teamMembersChecker.GetOtherTeamMembersCurrentUserIsAuthorizedAsync(
            Operation.UserMembership_Edit, cancellationToken).ConfigureAwait(false);

        // The current user is always added, so people can see themselves even without teams.
        var returnUserIds = visibleUsers.Select(tm => tm.UserId)
            .Append(_userAccessor.User.UserId)
            .ToHashSet();

        // Filtering the loaded users keeps their order and drops ids that were not found.
        return users
            .Where(u => returnUserIds.Contains(u.UserId))
            .ToArray();
    }
}
