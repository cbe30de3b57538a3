/*
 * Builds a UserContext for a user. It awaits an authorization token from AuthorizationReader for
 * an authorization view of the user, then adds that user's settings scopes.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class UserContextFactory(AuthorizationReader authorizationReader)
{
    public async Task<UserContext> CreateAsync(ServerUser user, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task(nameof(UserContextAccessor) + "." + nameof(CreateAsync));

        var authorizationUser = AuthorizationUser.Create(user);
        var authorizationToken = await authorizationReader
            .CreateAuthorizationTokenAsync(authorizationUser, cancellationToken);
        // Settings scopes depend only on the user id, not on the token.
        var settingsScopes = SettingsScopes.User(user.UserId);

        return new UserContext(user, authorizationToken, settingsScopes);
    }
}
