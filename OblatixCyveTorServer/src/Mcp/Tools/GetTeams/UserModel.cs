/*
 * Projects a server user into a flat record for the teams tool. The stored numeric active status
 * is cast to ServerUserStatus and then converted to the model's status enum.
 */
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

public record UserModel(
	int Id,
	string Username,
	string Name,
	string? DisplayName,
	string? Email,
	UserStatusModel Status,
	int? PrimaryTeamId)
{
	public static UserModel Create(ServerUser user) => new(
		Id: user.UserId,
		Username: user.Username,
		Name: user.Name,
		DisplayName: user.DisplayName,
		Email: user.Email,
		Status: ((ServerUserStatus)user.ActiveStatus).ToUserStatusModel(),
		PrimaryTeamId: user.PrimaryTeamId);
}
