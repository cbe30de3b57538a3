namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user of the server, stored as a document. UserType ("CyveTor", "Windows") and UserKey (the
/// lower-case user name, or the Windows SID) identify the account.
/// </summary>
public record ServerUser
{
    public int UserId { get; init; }

    public string UserType { get; init; }

    public string UserKey { get; init; }

    public string Username { get; init; }

    public string Name { get; init; }

    public string DisplayName { get; init; }

    public string? Email { get; init; }

    /// <summary>
    /// The password hash.
    /// </summary>
    public string? Password { get; init; }

    public string? LockSecret { get; init; }

    public string? PasswordResetSecret { get; init; }

    public string? CookieSecret { get; init; }

    public string? ClientSecret { get; init; }

    public int? PrimaryTeamId { get; init; }

    public int ActiveStatus { get; init; }

    public ServerUser Archive() => this with { ActiveStatus = EActiveStatus.Archived };

    public ServerUser Activate() => this with { ActiveStatus = EActiveStatus.Active };

    /// <summary>
    /// The user with new names; a null e-mail address keeps the one it has.
    /// </summary>
    public ServerUser Update(string username, string displayName, string userKey, string? email) =>
        this with { Username = username, DisplayName = displayName, UserKey = userKey, Email = email ?? Email };

    /// <summary>
    /// The values of ActiveStatus.
    /// </summary>
    public static class EActiveStatus
    {
        public const int Active = 0;
        public const int Archived = 4;
    }
}
