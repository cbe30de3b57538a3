using System.Net.Mail;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// An account of the server's own sign-in, with the plain values to store for it (IUserService
/// hashes and encrypts them). The user key is the lower-case user name.
/// </summary>
public class CyveTorUser : IUserSource
{
    public const string Type = "CyveTor";

    /// <summary>
    /// A forgotten-password request: the reset secret to give the user, asked for at utcNow.
    /// </summary>
    public CyveTorUser(string username, string passwordResetSecret, DateTime utcNow)
    {
        Username = username;
        PasswordResetSecret = passwordResetSecret;
        RequestedUtcTime = utcNow;
    }

    /// <summary>
    /// A user to lock until a password is set with the lock secret.
    /// </summary>
    public CyveTorUser(string username, string? displayName, string lockSecret)
    {
        Username = username;
        DisplayName = displayName;
        LockSecret = lockSecret;
    }

    public CyveTorUser(string username, string? displayName, string? password, string? cookieSecret, string? clientSecret,
        string? passwordResetSecret = null, string? lockSecret = null, string? email = null)
    {
        Username = username;
        DisplayName = displayName;
        Password = password;
        CookieSecret = cookieSecret;
        ClientSecret = clientSecret;
        PasswordResetSecret = passwordResetSecret;
        LockSecret = lockSecret;
        Email = email;
    }

    public string UserType => Type;

    public string UserKey => Username.ToLower();

    public string Username { get; }

    public string? DisplayName { get; }

    public string? Password { get; }

    public string? CookieSecret { get; }

    public string? ClientSecret { get; }

    public string? PasswordResetSecret { get; }

    public string? LockSecret { get; }

    public string? Email { get; }

    public DateTime? RequestedUtcTime { get; }

    public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        return Task.FromResult<UserDetails?>(new UserDetails(DisplayName ?? Username, Email ?? (MailAddress.TryCreate(Username, out _) ? Username : null)));
    }
}
