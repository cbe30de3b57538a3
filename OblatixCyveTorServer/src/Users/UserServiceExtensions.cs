/*
 * Single-user form of IUserService.GetAllowedOperationsAsync: it passes a one-element array and
 * returns that user's set of allowed operations.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public static class UserServiceExtensions
{
    public static async Task<IReadOnlySet<ServerUserOperation>> GetAllowedOperationsAsync(
        this IUserService userService,
        ServerUser user,
        int currentUserId,
        CancellationToken cancellationToken = default)
    {
        var allowedOps = await userService
            .GetAllowedOperationsAsync([user], currentUserId, cancellationToken)
            .ConfigureAwait(false);

        // Single throws unless the result has exactly one entry.
        return allowedOps.Single().Value;
    }
}
