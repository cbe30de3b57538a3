/*
 * Turns an optional team id and a list of user-id strings into the data sources for a timesheet
 * query.
 */
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timesheets;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

public static class TimesheetDataSourceExtensions
{
    public static TimesheetDataSource[]? CreateDataSources(this int? teamId, string[]? userIds, IUserAccessor userAccessor)
    {
        var dataSources = (userIds ?? [])
            .Select(u =>
            {
                // Any entry that parses to no user id falls back to the current user's id.
                var tu = TeamMember.Parse(u);
                if (tu.UserId != default)
                    return new TimesheetDataSource(UserId: tu.UserId, EnvironmentId: tu.EnvironmentId);

                return new TimesheetDataSource(UserId: userAccessor.User.UserId);
            })
            .AppendIfNotNull(teamId.HasValue ? new TimesheetDataSource(TeamId: teamId.Value) : null)
            .ToArray();

        // An empty result becomes null rather than an empty array.
        return dataSources.Any() ? dataSources : null;
    }
}
