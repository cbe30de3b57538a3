namespace Oblatix.CyveTor.Shared.Users.Caching;

/// <summary>
/// Synchronous reads of the users that the user database keeps in memory.
/// </summary>
public class UserCache
{
    private readonly UserDatabase _userDatabase;

    public UserCache(UserDatabase userDatabase)
    {
        _userDatabase = userDatabase;
    }

    public IEnumerable<ServerUser> Users => _userDatabase.Users;

    public ServerUser? Get(int userId) => _userDatabase.Users.FirstOrDefault(u => u.UserId == userId);
}
