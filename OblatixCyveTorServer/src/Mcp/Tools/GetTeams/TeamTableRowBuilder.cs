/*
 * Collects one row per added team. It can also build a shared user table where each member is
 * stored once and teams point at members by reference.
 */
namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

public class TeamTableRowBuilder(bool includeMemberRefs)
{
	private readonly List<TeamsTable.Row> _teams = [];
	private readonly Shared.Mcp.Tools.TableRows<UserTable.Row> _users = new();

	public IEnumerable<TeamsTable.Row> Teams => _teams;
	public IEnumerable<Shared.Mcp.Tools.RefRow<UserTable.Row>> Users => _users.Rows();

	public void Add(TeamModel team)
	{
		// Distinct stops a user listed twice in one team from producing duplicate refs. When
		// includeMemberRefs is false, MemberRefs stays null and no users are added.
		var memberRefs = includeMemberRefs
				? team.Members.Select(m => _users.GetOrAdd(UserTable.Row.Create(m)).Value).Distinct().ToArray()
				: null;

		_teams.Add(new TeamsTable.Row(team.Id, team.Name, team.ExternalSourceName, memberRefs));
	}
}
