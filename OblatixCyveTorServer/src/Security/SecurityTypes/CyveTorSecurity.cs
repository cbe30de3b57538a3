/*
 * Makes a server account an administrator. It looks the account up by its lower-cased user name,
 * and creates it with an encrypted cookie secret when it is missing. It saves a new password hash
 * when a password is to be set, then adds the user to the server's Administrator role.
 */
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security.SecurityTypes;

/// <summary>
/// The server's own accounts: user name and password.
/// </summary>
public class CyveTorSecurity(IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase, PasswordHasher passwordHasher, TokenGenerator tokenGenerator) : ISecurityService
{
    public async Task<AddAdministratorResult> AddAdministratorAsync(string username, string? password, bool updateExisting, bool writeToConsole, CancellationToken cancellationToken)
    {
        // A blank name skips the lookup. Keys are stored in lower case, so "Admin" and "admin"
        // find the same account.
        var existing = string.IsNullOrWhiteSpace(username)
            ? null
            : (await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(CyveTorUser.Type, username.ToLower()), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

        // An existing account may become an administrator without a password, but a new one needs
        // a password.
        if (string.IsNullOrWhiteSpace(username) || existing == null && string.IsNullOrEmpty(password))
        {
            if (writeToConsole)
            {
                ConsoleWriter.Error("An administrator needs a user name and a password.");
            }

            return AddAdministratorResult.Failed;
        }

        var user = existing ?? new ServerUser
        {
            UserType = CyveTorUser.Type,
            UserKey = username.ToLower(),
            Username = username,
            Name = username,
            DisplayName = username,
            CookieSecret = EncryptionHelper.Encrypt(tokenGenerator.Generate())
        };

        // With updateExisting but no password, an existing account keeps its current password and
        // is not saved.
        if (existing == null || updateExisting && !string.IsNullOrEmpty(password))
        {
            // Saving also clears LockSecret, so setting the password unlocks a locked account. The
            // saved user is kept, and its UserId is the one added to the role.
            user = await userDatabase.SaveAsync(user with { Password = passwordHasher.HashPassword(password!), LockSecret = null }, cancellationToken).ConfigureAwait(false);
        }

        // An account that is already an administrator leaves the role unchanged, because
        // AddMembersAsync takes the union.
        await serverRoleDatabase.AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), cancellationToken, user.UserId).ConfigureAwait(false);

        if (writeToConsole)
        {
            ConsoleWriter.Success($"Administrator {username} added.");
        }

        return AddAdministratorResult.Ok;
    }
}
