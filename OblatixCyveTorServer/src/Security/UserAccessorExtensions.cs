/*
 * Returns the current user, or null when HasValue is false, without reading User.
 */
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public static class UserAccessorExtensions
{
    public static ServerUser? GetUserOrNull(this IUserAccessor userAccessor)
        => userAccessor.HasValue ? userAccessor.User : null;
}
