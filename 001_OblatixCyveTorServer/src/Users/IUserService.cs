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
}
