using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Timelines.Legacy;

/// <summary>
/// The log line for a failed request on a timeline of protocol version 2.
/// </summary>
public class ErrorHelper(LegacyTimelineDatabase legacyTimelineDatabase, IUserAccessor userAccessor)
{
    public async Task<string> CreateTimelineErrorMessageAsync(Exception exception, string timelineId, CancellationToken cancellationToken)
    {
        var timeline = await legacyTimelineDatabase.GetTimelineAsync(timelineId, cancellationToken).ConfigureAwait(false);
        var user = userAccessor.HasValue ? userAccessor.User.Username : null;
        return $"Timeline '{timelineId}' (key '{timeline?.TimelineKey}', owner {timeline?.OwnerId}, user '{user}'): {exception}";
    }
}
