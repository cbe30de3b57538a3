/*
 * Copies a server user's id, user name and display name for the work-time user list.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

public class WorkTimeUser(ServerUser user)
{
    public int UserId { get; } = user.UserId;
    public string Username { get; } = user.Username;
    public string DisplayName { get; } = user.DisplayName;
}
