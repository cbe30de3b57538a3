/*
 * Serves the UI API that lists timelines grouped by the environment (database) they came from, and
 * that deletes, renames or merges them. Get loads visible timelines, all environments, all users
 * and, when enabled, screenshot diagnostics, then builds one view model per environment with
 * per-caller permission flags. DeleteTimeline and DeleteDatabase both delete through
 * DeleteTimelineAsync, which checks write access and holds the timeline lock during deletion.
 * Holding the EditTimelines operation lets a caller act on other users' data; without it a caller
 * acts only on their own.
 */
using System.Security;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

/// <summary>
/// Every action here carries [Authorize], so only authenticated callers reach any endpoint under
/// this route.
/// </summary>
[Route("ui-api/myTimelines")]
public class MyTimelinesController : Controller
{
    private readonly IUserDatabase _userDatabase;
    private readonly ITimelineService _timelineService;
    private readonly TimelineServiceHelper _timelineServiceHelper;
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
    private readonly TimelineLockService _timelineLockService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
    private readonly TimelinesViewHelper _timelinesViewHelper;
    private readonly IUserAccessor _userAccessor;
    private readonly GlobalAppSettings _appSettings;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly ServerTagTimelineService _serverTagTimelineService;
    private readonly MyTimelinesControllerService _myTimelinesControllerService;


    public MyTimelinesController(
        IUserDatabase userDatabase,
        ITimelineService timelineService,
        TimelineServiceHelper timelineServiceHelper,
        TimelineEnvironmentDatabase timelineEnvironmentDatabase,
        TimelineLockService timelineLockService,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
        TimelinesViewHelper timelinesViewHelper,
        IUserAccessor userAccessor,
        GlobalAppSettings appSettings,
        IMultitenancySettings multitenancySettings,
        ServerTagTimelineService serverTagTimelineService,
        MyTimelinesControllerService myTimelinesControllerService)
    {
        _userDatabase = userDatabase;
        _timelineService = timelineService;
        _timelineServiceHelper = timelineServiceHelper;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
        _timelineLockService = timelineLockService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
        _timelinesViewHelper = timelinesViewHelper;
        _userAccessor = userAccessor;
        _appSettings = appSettings;
        _multitenancySettings = multitenancySettings;
        _serverTagTimelineService = serverTagTimelineService;
        _myTimelinesControllerService = myTimelinesControllerService;
    }
    
    /// <summary>
    /// Returns one DatabaseViewModel per environment that has at least one visible timeline,
    /// ordered by device display name.
    /// </summary>
    [Authorize]
    [HttpGet("")]
    public async Task<DatabaseViewModel[]> Get(CancellationToken cancellationToken)
    {
        var timelines = await _timelineServiceHelper.GetTimelinesVisibleToCurrentUserAsync(cancellationToken);
        // Keyed by EnvironmentId; ToDictionary throws on a duplicate id, and the indexers below
        // throw if a timeline refers to an environment missing here.
        var timelineEnvironments = (await _timelineEnvironmentDatabase.GetAllAsync(cancellationToken)).ToDictionary(x => x.Environment.EnvironmentId);
        var appSettings = _appSettings.GetSnapshot();
        var deviceInfo = appSettings.GetCurrentSystemEnvironment();
        // Every timeline owner must be present here, because the grouping below indexes
        // users[OwnerId] without a fallback.
        var users = (await _userDatabase.GetAllUsersAsync(cancellationToken)).ToDictionary(u => u.UserId);
        var isAuthorizedToEditTimelines = _authorizationTokenAccessor.Token.IsAuthorized(Operation.EditTimelines);
        // Diagnostics are fetched only when screenshots are enabled. They are keyed by owner id
        // strings, device names fall back to the environment's DeviceSystemName or "", and entries
        // without a DatabaseId are dropped before grouping.
        var screenshotsDiagnostics = appSettings.GetScreenshotsSettings().Enabled ?
            (await _screenshotsDiagnosticsService.GetScreenshotsDiagnosticsAsync(timelines.Select(t => t.OwnerId.ToString()).ToArray(),
                 environmentId => _timelinesViewHelper.GetDeviceName(environmentId, deviceInfo.EnvironmentId,
                     () => timelineEnvironments.GetValueOrDefault(environmentId)?.Environment.DeviceSystemName) ?? "", users, cancellationToken))
            .Where(sd => sd.DatabaseId != null).GroupBy(sd => sd.DatabaseId).ToDictionary(sd => sd.Key,
                sd => sd.ToArray()) : new Dictionary<string, ScreenshotsDiagnosticsViewModel[]>();
        // Owners who already own a server tag timeline; only their other tag timelines can be
        // offered for merging.
        var usersWithServerTagTimeline = timelines.Where(_serverTagTimelineService.IsServerTagTimeline).Select(t => t.OwnerId).ToHashSet();
        // Anonymous pairs keep each timeline with its environment, so grouping by the environment
        // object yields one group per database.
        return timelines
            .Select(t => new { Timeline = t, TimelineEnvironment = timelineEnvironments[t.EnvironmentId] })
            .GroupBy(x => x.TimelineEnvironment)
            .Select(g =>
            {
                // Distinct owners of the timelines in this environment; a shared database has
                // several entries here.
                var owners = g.Select(x => users[x.Timeline.OwnerId]).Distinct().ToArray();
                // UpdatedUtcTime is the newest timeline in the group; First is safe because a
                // group is never empty. CanRename and CanDelete need an owned environment and
                // either EditTimelines or a sole owner equal to the caller: with two owners, a
                // caller without EditTimelines gets false even if they are one of them.
                return new DatabaseViewModel
                {
                    DatabaseId = g.Key.Environment.EnvironmentId,
                    UserDisplayNames = owners.Select(o => o.DisplayName).ToArray(),
                    Usernames = owners.Select(o => o.Username).ToArray(),
                    DeviceDisplayName = _timelinesViewHelper.GetDeviceName(g.Key.Environment.EnvironmentId, deviceInfo.EnvironmentId, () => g.Key.DeviceDisplayName),
                    NoOfTimelines = g.Count(),
                    UpdatedUtcTime = g.OrderByDescending(x => x.Timeline.UpdatedUtcTime).First().Timeline.UpdatedUtcTime,
                    Versions = [g.Key.Environment.ApplicationVersion],
                    CanRename = g.Key.OwnerId != null && (isAuthorizedToEditTimelines || (owners.Length == 1 && owners[0].UserId == _userAccessor.User.UserId)),
                    CanDelete = g.Key.OwnerId != null && (isAuthorizedToEditTimelines || (owners.Length == 1 && owners[0].UserId == _userAccessor.User.UserId)),
                    IsServerDatabase = deviceInfo.EnvironmentId == g.Key.Environment.EnvironmentId,
                    Timelines = g.Select(x => new TimelineViewModel
                    {
                        Username = owners.First(u => x.Timeline.OwnerId == u.UserId).DisplayName,
                        TimelineKey = x.Timeline.TimelineKey,
                        DisplayName = x.Timeline.Name ?? "",
                        SchemaName = x.Timeline.Schema?.Type?.Name ?? "",
                        CurrentChangeId = x.Timeline.GetLastChangeId()?.Sequence ?? 0,
                        UpdatedUtcTime = x.Timeline.UpdatedUtcTime,
                        Version = x.TimelineEnvironment.Environment.ApplicationVersion,
                        DeviceDisplayName = _timelinesViewHelper.GetDeviceName(x.Timeline, deviceInfo,
                            eid => timelineEnvironments[eid]) ?? "",
                        CanDelete = isAuthorizedToEditTimelines || (x.Timeline.OwnerId == _userAccessor.User.UserId),
                        CanMerge = isAuthorizedToEditTimelines && x.Timeline.Schema?.Type?.Name == "CyveTor/Tags" && usersWithServerTagTimeline.Contains(x.Timeline.OwnerId) && !_serverTagTimelineService.IsServerTagTimeline(x.Timeline),
                    }).ToArray(),
                    ScreenshotsDiagnostics = screenshotsDiagnostics.ContainsKey(g.Key.Environment.EnvironmentId) ? screenshotsDiagnostics[g.Key.Environment.EnvironmentId] : Array.Empty<ScreenshotsDiagnosticsViewModel>(),
                };
            })
            .OrderBy(t => t.DeviceDisplayName)
            .ToArray();
    }

    /// <summary>
    /// An unknown key returns without error. CancellationToken.None means an aborted request does
    /// not cancel the deletion.
    /// </summary>
    [Authorize]
    [HttpPost("deleteTimeline")]
    public async Task DeleteTimeline(string timelineKey)
    {
        if ((await _timelineService.GetTimelineAsync(timelineKey, CancellationToken.None)) is not { } timeline) return;
        await DeleteTimelineAsync(timeline, CancellationToken.None);
    }
    
    /// <summary>
    /// Beyond [Authorize], no permission check is made here; all merge handling is delegated to the
    /// controller service.
    /// </summary>
    [Authorize]
    [HttpPost("mergeTimeline")]
    public async Task MergeTimeline(string timelineKey)
    {
        await _myTimelinesControllerService.MergeTimelineIntoServerTagTimelineAsync(timelineKey, CancellationToken.None);
    }

    /// <summary>
    /// Environments that are not found or have no owner are left untouched, timelines and
    /// screenshots alike.
    /// </summary>
    [Authorize]
    [HttpPost("deleteDatabase")]
    public async Task DeleteDatabase(string databaseId)
    {
        var isAuthorizedToEditTimelines = _authorizationTokenAccessor.Token.IsAuthorized(Operation.EditTimelines);
        var env = await _timelineEnvironmentDatabase.GetAsync(databaseId, CancellationToken.None);
        if (env?.OwnerId != null)
        {
            // Without EditTimelines, only the caller's own timelines in this database are
            // selected. ToArray materializes the list before deleting starts. A SecurityException
            // from DeleteTimelineAsync stops the loop, and timelines deleted before it stay
            // deleted.
            foreach (var timeline in (await _timelineService.GetTimelinesAsync(CancellationToken.None)).Where(t => t.EnvironmentId == databaseId && (t.OwnerId == _userAccessor.User.UserId || (isAuthorizedToEditTimelines))).ToArray())
            {
                await DeleteTimelineAsync(timeline, CancellationToken.None);
            }

            // With EditTimelines, all screenshots of the database are removed; otherwise only the
            // caller's screenshots for it.
            if (isAuthorizedToEditTimelines)
            {
                await _screenshotsDiagnosticsService.DeleteScreenshotsAsync(databaseId, CancellationToken.None);
            }
            else
            {
                await _screenshotsDiagnosticsService.DeleteScreenshotsAsync(_userAccessor.User.UserId.ToString(), databaseId, CancellationToken.None);
            }
        }
    }

  /// <summary>
  /// Blank or whitespace names are ignored without error.
  /// </summary>
  [Authorize]
    [HttpPost("renameDatabase")]
    public async Task RenameDatabase(string databaseId, string name)
    {
        if (!string.IsNullOrWhiteSpace(name))
        {
            var env = await _timelineEnvironmentDatabase.GetAsync(databaseId, CancellationToken.None);
            if (env?.OwnerId == null) return; // Environment not found or owner unknown
            // Callers who do not own the environment must pass the EditTimelines assertion.
            if (env.OwnerId != _userAccessor.User.UserId) _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTimelines);
            // With multitenancy enabled, the rename is skipped silently if any timeline in this
            // database belongs to another user. This applies even to callers with EditTimelines.
            if (_multitenancySettings.Enabled)
            {
                if ((await _timelineService.GetTimelinesAsync(CancellationToken.None).ConfigureAwait(false)).Any(x => x.EnvironmentId == databaseId && x.OwnerId != _userAccessor.User.UserId))
                {
                    return;
                }
            }
            // The existing owner is passed back, so renaming does not change who owns the
            // environment.
            await _timelineEnvironmentDatabase.CreateOrUpdateDeviceDisplayNameAsync(env.Environment.EnvironmentId, name, env.OwnerId, cancellationToken: CancellationToken.None);
        }
    }


    [Authorize]
    [HttpPost("deleteScreenshots")]
    public async Task DeleteScreenshots(string userId, string databaseId)
    {
        // The comparison uses the string form of the caller's id; any other user id requires the
        // EditTimelines assertion.
        if (userId != _userAccessor.User.UserId.ToString()) _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTimelines);
        await _screenshotsDiagnosticsService.DeleteScreenshotsAsync(userId, databaseId, CancellationToken.None);
    }

    /// <summary>
    /// Shared by both delete endpoints. The access check runs before taking the lock, so a denied
    /// caller never waits on it.
    /// </summary>
    private async Task DeleteTimelineAsync(Timeline timeline, CancellationToken cancellationToken)
    {
        if (!_timelineServiceHelper.HasWriteAccessToTimeline(timeline.OwnerId)) throw new SecurityException("Not allowed."); 
        // Waits up to 10 seconds for the update lock; disposing the handle at the end of the using
        // block releases it after deletion.
        using (await _timelineLockService.LockTimelineForUpdateAsync(timeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken))
        {
            // "UserRequest" is passed as the reason for the deletion.
            await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "UserRequest", null, cancellationToken);
        }
    }
}
