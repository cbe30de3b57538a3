/*
 * Flat user row used for OData filtering and table output, built from a server user.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

public record UserModel(
    int Id,
    string Username,
    string Name,
    string DisplayName,
    string Email,
    UserStatusModel Status,
    int? PrimaryTeamId
)
{
    /// <summary>
    /// ActiveStatus is cast to ServerUserStatus before converting, so its value must match that
    /// enum's numbering.
    /// </summary>
    public static UserModel Create(ServerUser user) =>
        new(
            user.UserId,
            user.Username,
            user.Name,
            user.DisplayName,
            user.Email,
            ((ServerUserStatus)user.ActiveStatus).ToUserStatusModel(),
            user.PrimaryTeamId
        );
}
