/*
 * Narrows the timelines the current user may view to those whose owner passes the tool's user
 * filter. The predicate is built once per call and then tested against each visible timeline's
 * owner id.
 */
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp;

public static class McpTimelineServiceHelperExtensions
{
    /// <summary>
    /// The timelines the current user may view whose owners are in the tool's user filter.
    /// </summary>
    public static async Task<Timeline[]> GetTimelinesInUserFilterAsync(this TimelineServiceHelper timelineServiceHelper, UserFilter? userFilter, IUserAccessor userAccessor,
        CancellationToken cancellationToken)
    {
        var matchesUser = UserFilterPredicate.Build(userFilter, userAccessor);
        // Visibility is settled first by the helper, and the user filter can only remove timelines
        // from that set, never add any.
        return (await timelineServiceHelper.GetTimelinesVisibleToCurrentUserAsync(cancellationToken).ConfigureAwait(false)).Where(t => matchesUser(t.OwnerId)).ToArray();
    }
}
