namespace Oblatix.CyveTor.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken = default);

    Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds);

    /// <summary>
    /// Stores the user; a UserId of 0 gets the next free id. Returns the stored user.
    /// </summary>
    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

    /// <summary>
    /// Keeps the user from being deleted until the result is disposed.
    /// </summary>
    Task DeleteAsync(int userId, CancellationToken cancellationToken);

    Task<IDisposable> LockDeleteAsync(int userId);
}
