using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public static class PrimaryTeamExtensions
{
    /// <summary>
    /// A user's primary team is one of the teams the user is a member of.
    /// </summary>
    public static bool CanBePrimaryTeamForUser(this Team team, int userId) => team.Members.Any(m => m.UserId == userId);
}
