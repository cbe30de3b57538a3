using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Salted, iterated password hashes (the framework's Identity hasher).
/// </summary>
public class PasswordHasher
{
    private readonly Microsoft.AspNetCore.Identity.PasswordHasher<ServerUser> _hasher = new();

    public string HashPassword(string password) => _hasher.HashPassword(null!, password);

    /// <summary>
    /// False for a user without a password.
    /// </summary>
    public bool VerifyHashedPassword(string? hashedPassword, string password)
    {
        return hashedPassword != null
               && _hasher.VerifyHashedPassword(null!, hashedPassword, password) != Microsoft.AspNetCore.Identity.PasswordVerificationResult.Failed;
    }
}
