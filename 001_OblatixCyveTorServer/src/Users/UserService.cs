using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// Creates and changes users. Secrets are stored encrypted and passwords hashed.
/// </summary>
public class UserService(IUserDatabase userDatabase, PasswordHasher passwordHasher, AuthorizationReader authorizationReader) : IUserService
{
    /// <summary>
    /// The users live in the server's own database, which the server always writes.
    /// </summary>
    public bool CanEditUsers => true;

    public async Task<ServerUser[]> GetOrCreateUsersAsync(IUserSource[] userSources, CancellationToken cancellationToken)
    {
        var users = new List<ServerUser>();
        foreach (var source in userSources)
        {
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
        var source = (CyveTorUser) userSource;
        var user = await FindAsync(source.UserKey, u => u.LockSecret != null && u.LockSecret == EncryptionHelper.Encrypt(source.LockSecret), cancellationToken).ConfigureAwait(false);
        await SavePasswordAsync(user with { LockSecret = null }, source, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets the password of the user who asked for a reset with the source's reset secret.
    /// </summary>
    public async Task ResetPasswordAsync(CyveTorUser userSource, CancellationToken cancellationToken)
    {
        var user = await FindAsync(userSource.UserKey, u => u.PasswordResetSecret != null && u.PasswordResetSecret == EncryptionHelper.Encrypt(userSource.PasswordResetSecret), cancellationToken).ConfigureAwait(false);
        await SavePasswordAsync(user with { PasswordResetSecret = null }, userSource, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Gives the user with that user name or e-mail address the source's reset secret; null when
    /// there is no such user of the server's own sign-in.
    /// </summary>
    public async Task<ServerUser?> ForgetPasswordAsync(CyveTorUser userSource, CancellationToken cancellationToken)
    {
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
        var user = users.FirstOrDefault(u => u.UserType == CyveTorUser.Type
                                             && (u.UserKey == userSource.UserKey || string.Equals(u.Email, userSource.Username, StringComparison.OrdinalIgnoreCase)));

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
        var token = await authorizationReader.CreateAuthorizationTokenAsync(currentUser == null ? null : AuthorizationUser.Create(currentUser), cancellationToken).ConfigureAwait(false);
        var result = new Dictionary<int, IReadOnlySet<ServerUserOperation>>();

        foreach (var user in users)
        {
            var operations = new HashSet<ServerUserOperation>();
            if (await authorizationReader.IsAuthorizedAsync(token, user.UserId, Operation.ManageUsers, cancellationToken).ConfigureAwait(false))
            {
                operations.Add(ServerUserOperation.SetPrimaryTeam);
                if (user.UserId != currentUserId)
                {
                    operations.Add(user.ActiveStatus == ServerUser.EActiveStatus.Archived ? ServerUserOperation.Unarchive : ServerUserOperation.Archive);
                }
            }

            result[user.UserId] = operations;
        }

        return result;
    }

    private async Task<ServerUser> FindAsync(string userKey, Func<ServerUser, bool> match, CancellationToken cancellationToken)
    {
        var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(CyveTorUser.Type, userKey), cancellationToken).ConfigureAwait(false);
        return users.SingleOrDefault(match) ?? throw new InvalidOperationException($"No user {userKey} with that secret.");
    }

    private Task<ServerUser> SavePasswordAsync(ServerUser user, CyveTorUser source, CancellationToken cancellationToken)
    {
        return userDatabase.SaveAsync(user with
        {
            Password = passwordHasher.HashPassword(source.Password!),
            CookieSecret = EncryptionHelper.Encrypt(source.CookieSecret),
            ClientSecret = EncryptionHelper.Encrypt(source.ClientSecret)
        }, cancellationToken);
    }
}
