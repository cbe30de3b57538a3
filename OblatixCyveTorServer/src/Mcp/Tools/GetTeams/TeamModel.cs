/*
 * Builds an immutable team record from a domain Team and resolves its member IDs against a
 * prebuilt user lookup.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

public record TeamModel(
	int Id,
	string Name,
	string? ExternalSourceName,
	UserModel[] Members)
{
	/// <summary>
	/// A member whose UserId is absent from usersById is dropped, not an error. The remaining
	/// members keep the order of team.Members.
	/// </summary>
	public static TeamModel Create(Team team, IReadOnlyDictionary<int, UserModel> usersById) =>
		new(
			Id: team.TeamId,
			Name: team.Name,
			ExternalSourceName: team.Source?.Name,
			Members: team.Members
					.Select(m => usersById.GetValueOrDefault(m.UserId))
					.Where(u => u != null)
					.Select(u => u!)
					.ToArray());
}
