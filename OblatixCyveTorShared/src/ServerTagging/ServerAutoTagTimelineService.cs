using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.ServerTagging;

/// <summary>
/// Each user's auto-tag timeline that the server keeps: schema AutoTag, homed on the server's own
/// device, key "ServerAutoTag-{userId}".
/// </summary>
public class ServerAutoTagTimelineService(ITimelineService timelineService, TimelineServiceHelper timelineServiceHelper, GlobalAppSettings appSettings)
{
    /// <summary>
    /// The user's auto-tag timeline, when the current user holds the operation on it.
    /// </summary>
    public async Task<Timeline?> GetAutoTagTimelineAsync(int userId, Operation operation, CancellationToken cancellationToken)
    {
        var timeline = await timelineService.GetTimelineAsync(Key(userId), cancellationToken).ConfigureAwait(false);
        return timeline == null ? null : (await timelineServiceHelper.GetAuthorizedTimelinesAsync([timeline], operation, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
    }

    /// <summary>
    /// Throws DBConcurrencyException when the user has one.
    /// </summary>
    public Task<Timeline> CreateServerAutoTagTimelineAsync(ServerUser user, SystemEnvironment clientEnvironment, TimelineProperty[]? properties, CancellationToken cancellationToken = default)
    {
        return timelineService.CreateTimelineAsync(CreateTimeline.ServerMaster(Key(user.UserId), null,
            appSettings.GetSnapshot(null, false).GetCurrentSystemEnvironment(), user.UserId, "AutoTags", ChangeLogSchemas.AutoTag, properties, clientEnvironment), cancellationToken);
    }

    private static string Key(int userId) => $"ServerAutoTag-{userId}";
}
