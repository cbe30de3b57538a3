using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// Creating users and changing them within the rights of the current user.
/// </summary>
public interface IUserService
{
    /// <summary>
    /// Whether the users can be changed here (the administrators among them too).
    /// </summary>
    bool CanEditUsers { get; }

    /// <summary>
    /// The users of the sources, created when the server has none of that type and key.
    /// </summary>
    Task<ServerUser[]> GetOrCreateUsersAsync(IUserSource[] userSources, CancellationToken cancellationToken);

    IUserSource CreateUserSource(string username, string? displayName, string? password, string? cookieSecret, string? clientSecret,
        string? lockSecret = null, string? email = null);

    Task UnlockUserAsync(IUserSource userSource, CancellationToken cancellationToken);

    Task ResetPasswordAsync(CyveTorUser userSource, CancellationToken cancellationToken);

    Task<ServerUser?> ForgetPasswordAsync(CyveTorUser userSource, CancellationToken cancellationToken);

    /// <summary>
    /// For each user (by id), what the current user may do to that user.
    /// </summary>
    Task<IReadOnlyDictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
        IReadOnlyCollection<ServerUser> users, int currentUserId, CancellationToken cancellationToken);

    /// <summary>
    /// Creates the user of a source of the server's own sign-in, locked until a password is set
    /// with its lock secret.
    /// </summary>
    Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken);

    Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken);

    Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation operation, CancellationToken cancellationToken);

    /// <summary>
    /// Locks the user of the server's own sign-in with the source's lock secret until a password
    /// is set with it; null when there is no such user.
    /// </summary>
    Task<ServerUser?> LockUserAsync(CyveTorUser userSource, CancellationToken cancellationToken);

    Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken);

    Task SetPrimaryTeamAsync(int userId, int? teamId, CancellationToken cancellationToken);

    /// <summary>
    /// Deletes the user and the user's roles.
    /// </summary>
    Task DeleteAsync(int userId, CancellationToken cancellationToken);

    /// <summary>
    /// Reads the names and e-mail addresses of Windows users again.
    /// </summary>
    Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken);
}
