/*
 * One user entry with a string id, display name and visible devices.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.UserTeam;

public class UserViewModel
{
	public string UserId { get; set; }
	public string Name { get; set; }
	public DeviceModel[] Devices { get; set; }
}
