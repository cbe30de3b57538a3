/*
 * One device entry: display name, environment id and server-tag flag.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.UserTeam;

public class DeviceModel
{
	public string Name { get; set; }
	public string Id { get; set; }
	public bool IsServerTagTimeline { get; set; }
}
