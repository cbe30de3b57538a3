/*
 * A user filter built from immutable settings that the With methods change on copies; Matches
 * requires every condition that is set, and a null condition filters nothing.
 */
namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// Which users to read: all, or only the given ids or account; archived users only when asked.
/// </summary>
public record UserDatabaseQuery
{
    public static readonly UserDatabaseQuery All = new();

    /// <summary>
    /// Defaults to true, so All also returns archived users.
    /// </summary>
    public bool IncludeArchived { get; init; } = true;

    public int[]? UserIds { get; init; }

    public string? UserType { get; init; }

    public string? UserKey { get; init; }

    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

    public UserDatabaseQuery WithUserId(int userId) => WithUserIds(userId);

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserType = userType, UserKey = userKey };

    public bool Matches(ServerUser user)
    {
        // An empty UserIds array matches no user. Only Archived (4) is excluded, so a Disabled
        // user (1) still matches. UserType ignores case, while UserKey must match exactly.
        return (IncludeArchived || user.ActiveStatus != ServerUser.EActiveStatus.Archived)
               && (UserIds == null || UserIds.Contains(user.UserId))
               && (UserType == null || string.Equals(UserType, user.UserType, StringComparison.OrdinalIgnoreCase))
               && (UserKey == null || UserKey == user.UserKey);
    }
}
