using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

/// <summary>
/// Which assignment counts for a user's application (by its key, any casing): the user's own, else
/// one for a team of the user, else the one for everyone; none for browsers.
/// </summary>
public class UserAssignmentsReader(ProductivityAssignmentsReader productivityAssignmentsReader, TeamDatabase teamDatabase)
{
    public async Task<Func<int, string, AssignmentValue?>> GetAsync(CancellationToken cancellationToken)
    {
        var assignments = (await productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false)).AllExcludingBrowsers
            .ToLookup(a => a.Key.Group.Key, StringComparer.OrdinalIgnoreCase);
        var teamIdsByUserId = (await teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .SelectMany(t => t.Members.Select(m => (m.UserId, t.TeamId))).ToLookup(m => m.UserId, m => m.TeamId);

        return (userId, groupKey) =>
        {
            var forGroup = assignments[groupKey].ToArray();
            return (forGroup.FirstOrDefault(a => a.Key.Assignee == new Assignee(AssigneeType.User, userId))
                    ?? forGroup.FirstOrDefault(a => a.Key.Assignee is { Type: AssigneeType.Team } assignee && teamIdsByUserId[userId].Contains(assignee.Id))
                    ?? forGroup.FirstOrDefault(a => a.Key.Assignee == null))?.Value;
        };
    }
}
