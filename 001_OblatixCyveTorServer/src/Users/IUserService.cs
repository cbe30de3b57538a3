using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// Creating users and changing them within the rights of the current user.
/// </summary>
public interface IUserService
{
    /// <summary>
    /// For each user (by id), what the current user may do to that user.
    /// </summary>
    Task<IReadOnlyDictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
        IReadOnlyCollection<ServerUser> users, int currentUserId, CancellationToken cancellationToken);
}
