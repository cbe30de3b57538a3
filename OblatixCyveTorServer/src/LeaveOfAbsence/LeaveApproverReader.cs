/*
 * Finds the users who may approve a given user's leave. It collects the authorization keys for
 * every team the user belongs to outside an environment, adds the server-wide key, and yields each
 * user whom the authorization reader reports as able to edit leave requests on those keys.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public class LeaveApproverReader(IUserDatabase userDatabase, TeamDatabase teamDatabase, AuthorizationReader authorizationReader)
{
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly TeamDatabase _teamDatabase = teamDatabase;
    private readonly AuthorizationReader _authorizationReader = authorizationReader;

    public async IAsyncEnumerable<ServerUser> GetApproversForUserAsync(int userId, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        // Only memberships with a null EnvironmentId count. Example: a user in teams 3 and 7 gives
        // the keys Team(3), Team(7) and Server. A user in no team still gets the Server key.
        var resourceKeys = teams.Where(t => t.Members.Any(m => m.UserId == userId && m.EnvironmentId is null)).Select(t => ResourceKey.Team(t.TeamId)).Append(ResourceKey.Server).ToArray();
        var approvers = await _authorizationReader.GetAuthorizedUsersAsync(resourceKeys, Operation.EditLeaveOfAbsenceRequests, allUsers, cancellationToken).ConfigureAwait(false);
        foreach (var user in approvers)
        {
            yield return user;
        }
    }
}
