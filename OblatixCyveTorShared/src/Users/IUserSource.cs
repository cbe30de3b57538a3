namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// An account that users are created from or matched with.
/// </summary>
public interface IUserSource
{
    string UserType { get; }

    string UserKey { get; }

    string Username { get; }

    Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}
