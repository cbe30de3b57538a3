using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.ActiveUsers;

/// <summary>
/// The days From..To; of UserIds (all when not given); on the timelines that
/// RestrictToAllowedApplicationsFilter lets through (all when not given).
/// </summary>
public record ActiveUserQuery(DateOnly From, DateOnly To, IReadOnlySet<int>? UserIds = null, Func<Timeline, bool>? RestrictToAllowedApplicationsFilter = null);

public record ActiveUser(int UserId, string Name);

/// <summary>
/// The users with activity in the query's days, with their display names.
/// </summary>
public class ActiveUserReader(ActivityTimeTimelineReader activityTimeTimelineReader, IUserDatabase userDatabase)
{
    public async IAsyncEnumerable<ActiveUser> GetActiveUsersAsync(ActiveUserQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var timelines = await activityTimeTimelineReader.GetAsync(new ActivityTimeTimelineQuery(query.From, query.To, query.RestrictToAllowedApplicationsFilter), cancellationToken)
            .ConfigureAwait(false);
        var userIds = timelines.Where(t => t.ActivityTimes.Length > 0 && query.UserIds?.Contains(t.OwnerId) != false).Select(t => t.OwnerId).Distinct().ToArray();
        foreach (var user in await userDatabase.GetUsersAsync(cancellationToken, userIds).ConfigureAwait(false))
        {
            yield return new ActiveUser(user.UserId, user.DisplayName);
        }
    }
}
