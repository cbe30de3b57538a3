/*
 * Finds and creates each user's server-side Tag timeline under the key that Key builds. It also
 * tells whether a timeline is such a one by its schema and environment. The environment id is the
 * current system environment's from settings, unless the caller passes one; passing it skips
 * taking a settings snapshot for each call.
 */
using System.Data;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.ServerTagging;

/// <summary>
/// Each user's tag timeline that the server keeps: schema Tag, homed on the server's own device,
/// key "ServerTag-{userId}".
/// </summary>
public class ServerTagTimelineService(ITimelineService timelineService, GlobalAppSettings appSettings)
{
    public bool IsServerTagTimeline(Timeline timeline) => IsServerTagTimeline(timeline, null);

    public bool IsServerTagTimeline(Timeline timeline, string? serverEnvironmentId)
    {
        return IsServerTagTimeline(timeline.EnvironmentId, timeline.Schema.Type.Name,
            serverEnvironmentId ?? appSettings.GetSnapshot(null, false).GetCurrentSystemEnvironment().EnvironmentId);
    }

    public bool IsServerTagTimeline(string environmentId, string schemaName, string serverEnvironmentId)
    {
        // Only the schema name and environment are compared, so any Tag timeline homed on the
        // server's environment counts, whatever its key.
        return schemaName == ChangeLogSchemas.Tag.Type.Name && environmentId == serverEnvironmentId;
    }

    public Task<Timeline?> GetServerTagTimelineAsync(int userId, CancellationToken cancellationToken)
    {
        return timelineService.GetTimelineAsync(Key(userId), cancellationToken);
    }

    /// <summary>
    /// Throws DBConcurrencyException when the user has one.
    /// </summary>
    public Task<Timeline> CreateServerTagTimelineAsync(ServerUser user, SystemEnvironment clientEnvironment, TimelineProperty[]? properties, CancellationToken cancellationToken = default)
    {
        return timelineService.CreateTimelineAsync(CreateTimeline.ServerMaster(Key(user.UserId), null,
            appSettings.GetSnapshot(null, false).GetCurrentSystemEnvironment(), user.UserId, "Tags", ChangeLogSchemas.Tag, properties, clientEnvironment), cancellationToken);
    }

    /// <summary>
    /// The user's server Tag timeline, created when the user has none.
    /// </summary>
    public async Task<Timeline?> EnsureServerTagTimelineCreatedForUserAsync(ServerUser user, CancellationToken cancellationToken)
    {
        // Get and create are separate calls, so two concurrent callers can both find none. The
        // second create then throws the DBConcurrencyException documented on
        // CreateServerTagTimelineAsync.
        return await GetServerTagTimelineAsync(user.UserId, cancellationToken).ConfigureAwait(false)
               ?? await CreateServerTagTimelineAsync(user, appSettings.GetSnapshot(null, false).GetCurrentSystemEnvironment(), null, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// For example, user 42 gives "ServerTag-42". Get and Create both use this key, which is how a
    /// user's timeline is found again.
    /// </summary>
    private static string Key(int userId) => $"ServerTag-{userId}";
}
