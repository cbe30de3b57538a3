/*
 * Carries a user's id and archived flag for authorization lookups, built from a ServerUser.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public record AuthorizationUser(int UserId, bool IsArchived)
{
	public static AuthorizationUser Create(ServerUser user)
	{
		return new AuthorizationUser(user.UserId, user.ActiveStatus == ServerUser.EActiveStatus.Archived);
	}
};
