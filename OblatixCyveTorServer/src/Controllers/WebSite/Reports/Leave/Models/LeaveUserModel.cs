/*
 * Copies a server user's id, username and display name into the shape leave pages use.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

public record LeaveUserModel(int UserId, string Username, string DisplayName)
{
    public static LeaveUserModel Create(ServerUser user) => new(user.UserId, user.Username, user.DisplayName);
}
