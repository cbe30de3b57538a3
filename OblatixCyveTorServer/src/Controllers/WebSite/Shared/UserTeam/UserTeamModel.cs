/*
 * Response shape of the user-team endpoint: name-sorted users and teams.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.UserTeam;

public class UserTeamModel
{
	public UserViewModel[] Users { get; set; }
	public TeamViewModel[] Teams { get; set; }
}
