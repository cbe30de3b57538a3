/*
 * One team entry for pickers, with its id sent as a string.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.UserTeam;

public class TeamViewModel
{
	public string TeamId { get; set; }
	public string Name { get; set; }
}
