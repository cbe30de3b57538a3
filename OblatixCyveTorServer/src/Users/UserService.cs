/*
 * Creates, finds and changes server users in the user database, storing secrets encrypted and
 * passwords hashed. Accounts of the server's own sign-in move through two cycles: CreateUserAsync
 * or LockUserAsync store an encrypted lock secret, and ForgetPasswordAsync stores an encrypted
 * reset secret. UnlockUserAsync and ResetPasswordAsync then find the user by that secret through
 * FindAsync, clear it, and write the new password through SavePasswordAsync. E-mail and
 * primary-team changes share UpdateAsync, which loads the user by id first. DeleteAsync removes
 * the user's timelines, role memberships and team memberships before the user row, all under a
 * delete lock from the user database.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// Creates and changes users. Secrets are stored encrypted and passwords hashed.
/// </summary>
public class UserService(IUserDatabase userDatabase, PasswordHasher passwordHasher, AuthorizationReader authorizationReader, ServerRoleDatabase serverRoleDatabase,
    TeamDatabase teamDatabase, ITimelineService timelineService, IWindowsUserFinder windowsUserFinder, GlobalAppSettings appSettings) : IUserService
{
    /// <summary>
    /// The users live in the server's own database, which the server always writes.
    /// </summary>
    public bool CanEditUsers => true;

    /// <summary>
    /// Users are looked up and created one source at a time, awaiting each in turn. If the same
    /// type and key appear twice in the array, the first pass creates the user and the second finds
    /// it, so both entries hold the same user.
    /// </summary>
    public async Task<ServerUser[]> GetOrCreateUsersAsync(IUserSource[] userSources, CancellationToken cancellationToken)
    {
        var users = new List<ServerUser>();
        foreach (var source in userSources)
        {
            // A new user gets the source's user name as Username, Name and DisplayName.
            // SingleOrDefault throws if the database holds more than one user with that type and
            // key.
            users.Add((await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(source.UserType, source.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault()
                      ?? await userDatabase.SaveAsync(new ServerUser
                      {
                          UserType = source.UserType,
                          UserKey = source.UserKey,
                          Username = source.Username,
                          Name = source.Username,
                          DisplayName = source.Username
                      }, cancellationToken).ConfigureAwait(false));
        }

        return users.ToArray();
    }

    public IUserSource CreateUserSource(string username, string? displayName, string? password, string? cookieSecret, string? clientSecret,
        string? lockSecret = null, string? email = null)
    {
        return new CyveTorUser(username, displayName, password, cookieSecret, clientSecret, lockSecret: lockSecret, email: email);
    }

    /// <summary>
    /// Sets the password of the user locked with the source's lock secret, and unlocks it.
    /// </summary>
    public async Task UnlockUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        // The cast throws InvalidCastException for any source that is not a CyveTorUser.
        var source = (CyveTorUser) userSource;
        // The stored lock secret is encrypted, so the source's secret is encrypted the same way
        // and the two results are compared. A user with no lock secret never matches.
        var user = await FindAsync(source.UserKey, u => u.LockSecret != null && u.LockSecret == EncryptionHelper.Encrypt(source.LockSecret), cancellationToken).ConfigureAwait(false);
        // Clearing the lock secret in the same save as the new password means one lock secret can
        // unlock the user only once.
        await SavePasswordAsync(user with { LockSecret = null }, source, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets the password of the user who asked for a reset with the source's reset secret.
    /// </summary>
    public async Task ResetPasswordAsync(CyveTorUser userSource, CancellationToken cancellationToken)
    {
        // This works like UnlockUserAsync but matches on the reset secret, which
        // ForgetPasswordAsync stored encrypted.
        var user = await FindAsync(userSource.UserKey, u => u.PasswordResetSecret != null && u.PasswordResetSecret == EncryptionHelper.Encrypt(userSource.PasswordResetSecret), cancellationToken).ConfigureAwait(false);
        // Clearing the reset secret means that secret cannot set the password a second time.
        await SavePasswordAsync(user with { PasswordResetSecret = null }, userSource, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Gives the user with that user name the source's reset secret; null when there is no such
    /// user of the server's own sign-in.
    /// </summary>
    public async Task<ServerUser?> ForgetPasswordAsync(CyveTorUser userSource, CancellationToken cancellationToken)
    {
        // Archived users are left out, so an archived account cannot start a reset. The type and
        // key are then filtered in memory over all other users.
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
        var user = users.FirstOrDefault(u => u.UserType == CyveTorUser.Type && u.UserKey == userSource.UserKey);

        // When nothing matches, nothing is written. Otherwise the reset secret replaces any
        // earlier one, so only the latest request can be used.
        return user == null
            ? null
            : await userDatabase.SaveAsync(user with { PasswordResetSecret = EncryptionHelper.Encrypt(userSource.PasswordResetSecret) }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Archive and Unarchive need the right to manage users over the target (globally or in one of
    /// its teams) and are never allowed on oneself; SetPrimaryTeam needs the same right.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
        IReadOnlyCollection<ServerUser> users, int currentUserId, CancellationToken cancellationToken)
    {
        var currentUser = await userDatabase.GetUserAsync(currentUserId, cancellationToken).ConfigureAwait(false);
        // A current user id with no user behind it still gets a token, built from null.
        var token = await authorizationReader.CreateAuthorizationTokenAsync(currentUser == null ? null : AuthorizationUser.Create(currentUser), cancellationToken).ConfigureAwait(false);
        var result = new Dictionary<int, IReadOnlySet<ServerUserOperation>>();

        foreach (var user in users)
        {
            var operations = new HashSet<ServerUserOperation>();
            // The ManageUsers check runs once for each target user with the same token, so the
            // right can come from the target's teams as well as from a global grant.
            if (await authorizationReader.IsAuthorizedAsync(token, user.UserId, Operation.ManageUsers, cancellationToken).ConfigureAwait(false))
            {
                operations.Add(ServerUserOperation.SetPrimaryTeam);
                // Example: a manager looking at their own row gets only SetPrimaryTeam. Looking at
                // another archived user gives SetPrimaryTeam and Unarchive.
                if (user.UserId != currentUserId)
                {
                    operations.Add(user.ActiveStatus == ServerUser.EActiveStatus.Archived ? ServerUserOperation.Unarchive : ServerUserOperation.Archive);
                }
            }

            // Every user gets an entry, even an empty set, so callers can index the result by any
            // user id they passed in.
            result[user.UserId] = operations;
        }

        return result;
    }

    public async Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        // Only sources of the server's own sign-in can be created here; any other kind fails this
        // cast.
        var source = (CyveTorUser) userSource;
        // The existence check uses the source's type and key, so user names that differ only in
        // case count as the same user.
        if (await GetAsync(source, cancellationToken).ConfigureAwait(false) != null)
        {
            throw new OperationValidationException($"The user {source.Username} exists.");
        }

        // No password is stored at creation. The user stays locked until UnlockUserAsync is called
        // with the same lock secret.
        return await userDatabase.SaveAsync(new ServerUser
        {
            UserType = source.UserType,
            UserKey = source.UserKey,
            Username = source.Username,
            Name = source.Username,
            DisplayName = source.DisplayName ?? source.Username,
            Email = source.Email,
            LockSecret = EncryptionHelper.Encrypt(source.LockSecret),
            CookieSecret = EncryptionHelper.Encrypt(source.CookieSecret),
            ClientSecret = EncryptionHelper.Encrypt(source.ClientSecret)
        }, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);
        // SingleOrDefault gives null when there is no match and throws when more than one user
        // shares the type and key.
        return users.SingleOrDefault();
    }

    public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation operation, CancellationToken cancellationToken)
    {
        // This asks for the operations allowed to the current user on this one user, then tests
        // the given operation against them.
        return (await this.GetAllowedOperationsAsync(user, currentUserId, cancellationToken).ConfigureAwait(false)).Contains(operation);
    }

    public async Task<ServerUser?> LockUserAsync(CyveTorUser userSource, CancellationToken cancellationToken)
    {
        var user = await GetAsync(userSource, cancellationToken).ConfigureAwait(false);
        // An existing lock secret is replaced, so only the newest one unlocks. The stored password
        // is kept as it is.
        return user == null ? null : await userDatabase.SaveAsync(user with { LockSecret = EncryptionHelper.Encrypt(userSource.LockSecret) }, cancellationToken).ConfigureAwait(false);
    }

    public Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
    {
        return UpdateAsync(userId, user => user with { Email = email }, cancellationToken);
    }

    public Task SetPrimaryTeamAsync(int userId, int? teamId, CancellationToken cancellationToken)
    {
        return UpdateAsync(userId, user => user with { PrimaryTeamId = teamId }, cancellationToken);
    }

    /// <summary>
    /// The user's timelines, roles and team memberships go with the user.
    /// </summary>
    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        // The lock is held until the method returns, across all four deletion steps.
        using var deleteLock = await userDatabase.LockDeleteAsync(userId).ConfigureAwait(false);

        // Only timelines the user owns are deleted, each with the reason "User deleted".
        foreach (var timeline in (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(t => t.OwnerId == userId))
        {
            await timelineService.DeleteTimelineAsync(timeline.TimelineKey, "User deleted", null, cancellationToken).ConfigureAwait(false);
        }

        // Distinct makes one removal call per role key, even if the user appears in that role more
        // than once.
        foreach (var resourceRoleKey in (await serverRoleDatabase.GetServerRoleMembersAsync(cancellationToken).ConfigureAwait(false)).Where(m => m.MemberId == userId).Select(m => m.ResourceRoleKey).Distinct())
        {
            await serverRoleDatabase.RemoveMembersAsync(resourceRoleKey, cancellationToken, userId).ConfigureAwait(false);
        }

        // Each team the user belongs to is saved again with its member list minus that user. Other
        // members stay as they are.
        foreach (var team in (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(t => t.Members.Any(m => m.UserId == userId)))
        {
            await teamDatabase.SaveAsync(team with { Members = team.Members.Where(m => m.UserId != userId).ToArray() }, cancellationToken).ConfigureAwait(false);
        }

        // The user row is deleted last, after every record that points to it has been removed.
        await userDatabase.DeleteAsync(userId, cancellationToken).ConfigureAwait(false);
    }

    public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        // The check comes before any user is touched, so on a server without Windows sign-in
        // nothing is updated.
        if (appSettings.GetSnapshotForGlobalScope().AuthenticationType() != "Windows")
        {
            throw new OperationValidationException("Windows sign-in is not in use on this server.");
        }

        foreach (var user in users)
        {
            // The user key is passed as the Windows security identifier.
            var details = await windowsUserFinder.GetUserDetailsAsync(user.UserKey, cancellationToken).ConfigureAwait(false);
            if (details != null)
            {
                // Users with no details found are skipped. A missing name or e-mail keeps the
                // stored value instead of clearing it.
                await userDatabase.SaveAsync(user with { DisplayName = details.Name ?? user.DisplayName, Email = details.Email ?? user.Email }, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private async Task UpdateAsync(int userId, Func<ServerUser, ServerUser> update, CancellationToken cancellationToken)
    {
        // A missing user throws NotFoundException before the update runs, so the update function
        // never receives null.
        var user = await userDatabase.GetUserAsync(userId, cancellationToken).ConfigureAwait(false) ?? throw new NotFoundException($"No user {userId}.");
        await userDatabase.SaveAsync(update(user), cancellationToken).ConfigureAwait(false);
    }

    private async Task<ServerUser> FindAsync(string userKey, Func<ServerUser, bool> match, CancellationToken cancellationToken)
    {
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(CyveTorUser.Type, userKey), cancellationToken).ConfigureAwait(false);
        // This throws when no user of the server's own sign-in has that key and secret, so a wrong
        // or used secret fails the call.
        return users.SingleOrDefault(match) ?? throw new InvalidOperationException($"No user {userKey} with that secret.");
    }

    private Task<ServerUser> SavePasswordAsync(ServerUser user, CyveTorUser source, CancellationToken cancellationToken)
    {
        // The source must carry a password, because the null-forgiving operator lets a null reach
        // the hasher. The cookie and client secrets are replaced by the source's values.
        return userDatabase.SaveAsync(user with
        {
            Password = passwordHasher.HashPassword(source.Password!),
            CookieSecret = EncryptionHelper.Encrypt(source.CookieSecret),
            ClientSecret = EncryptionHelper.Encrypt(source.ClientSecret)
        }, cancellationToken);
    }
}
