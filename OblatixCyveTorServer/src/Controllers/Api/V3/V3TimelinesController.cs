/*
 * Exposes an authorized HTTP API under api/timelines for listing and creating timelines. GET loads
 * timelines through the handler helper and checks which ones the user may view. It also works out
 * which are server tag timelines, then builds a list resource that asks per-key delegates for
 * users, lock state, tag status and content access. POST holds a lock on the calling user for the
 * whole request. With no key it creates a Tag or AutoTag timeline; with a key it creates the
 * timeline under a per-timeline update lock, replacing an existing one only on an allowed
 * republish. Both POST paths end by loading the new timeline's environment and returning a
 * single-timeline resource.
 */
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using System.Data;

using Oblatix.CyveTor.Server.ClientEnvironmentHandling;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3;

[Route("api/timelines")]
[Authorize]
public class V3TimelinesController(
    TimelinesHandlerHelper timelinesHandlerHelper,
    TimelineLockService timelineLockService,
    ITimelineService timelineService,
    ServerTagTimelineService serverTagTimelineService,
    ServerAutoTagTimelineService serverAutoTagTimelineService,
    TimelineEnvironmentDatabase timelineEnvironmentDatabase,
    IUris uris,
    IUserAccessor userAccessor,
    IUserDatabase userDatabase,
    TimelineServiceHelper timelineServiceHelper,
    GlobalAppSettings appSettings)
    : Controller
{
    private readonly TimelinesHandlerHelper _timelinesHandlerHelper = timelinesHandlerHelper;
    private readonly TimelineLockService _timelineLockService = timelineLockService;
    private readonly ITimelineService _timelineService = timelineService;
    private readonly ServerTagTimelineService _serverTagTimelineService = serverTagTimelineService;
    private readonly ServerAutoTagTimelineService _serverAutoTagTimelineService = serverAutoTagTimelineService;
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
    private readonly IUris _uris = uris;
    private readonly IUserAccessor _userAccessor = userAccessor;
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly TimelineServiceHelper _timelineServiceHelper = timelineServiceHelper;
    private readonly GlobalAppSettings _appSettings = appSettings;

    [HttpGet]
    [ApiVersion(3)]
    public async Task<V3TimelinesResource> Get(
        string? timelineKey,
        bool ownedOnly,
        string[]? environmentId,
        string? schemaName,
        CancellationToken cancellationToken)
    {
        // The helper returns timelines together with their environments and a user map, with every
        // source type included.
        var timelines = await _timelinesHandlerHelper.GetTimelinesAsync(
            timelineKey,
            ownedOnly,
            environmentId,
            schemaName,
            IncludeTimelineSourceType.All,
            cancellationToken);
        // Only Operation.ViewAnyTimeline is checked here, and the response is still built from
        // timelines.Timelines, so timelines that fail the check are listed too; this result only
        // sets a per-key flag.
        var viewableTimelines = await _timelineServiceHelper.GetAuthorizedTimelinesAsync(
            timelines.Timelines,
            Operation.ViewAnyTimeline,
            cancellationToken);
        // The keys of the viewable timelines drive the last flag passed to the resource.
        var timelinesWithContentAccess = viewableTimelines.Select(t => t.TimelineKey).ToHashSet();
        // The settings snapshot is read once per request and gives this server's environment id,
        // which every timeline is tested against to decide whether it is a server tag timeline.
        var deviceEnvironmentId = _appSettings.GetSnapshot().GetEnvironmentEnvironmentId();
        var serverTagTimelines = timelines.Timelines
            .Where(t => _serverTagTimelineService.IsServerTagTimeline(t, deviceEnvironmentId))
            .Select(t => t.TimelineKey)
            .ToHashSet();
        // Lock state is not precomputed: the lock service is asked for each key when the resource
        // calls the delegate, while tag status and content access come from the sets built above.
        return V3TimelinesResource.Create(
            _uris,
            _userAccessor,
            timelines.Timelines,
            timelines.TimelineEnvironments,
            V3TimelinePropertyResource.CreateDefault,
            id => timelines.Users[id],
            id => _timelineLockService.IsTimelineLocked(id),
            id => serverTagTimelines.Contains(id),
            id => timelinesWithContentAccess.Contains(id)
        );
    }

    [HttpPost]
    [ApiVersion(3)]
    public async Task<IActionResult> Post([FromBody]V3TimelineResource timelineResource)
    {
        // The lock on the current user's id is disposed only when Post returns, so it spans every
        // branch, including the early status-code returns and the final resource build.
        using var deleteUserLock = await _userDatabase.LockDeleteAsync(_userAccessor.User.UserId);
        // When Properties is null, timelineProperties stays null and is passed as null to
        // whichever create call runs; otherwise each property is created with true as its last
        // argument.
        var timelineProperties = timelineResource.Properties?.Select(tp => TimelineProperty.Create(tp.Name, tp.Value, tp.ValueHash, true)).ToArray();
        var clientEnvironment = HttpContext.GetClientEnvironment();

        Timeline timeline;
        bool isServerTagTimeline = false;
        // A missing key is only allowed for the Tag and AutoTag schemas, chosen by comparing the
        // schema name; a null Schema falls through to the 400 branch.
        if (timelineResource.TimelineKey is null)
        {
            if (timelineResource.Schema?.Name == ChangeLogSchemas.Tag.Type.Name)
            {
                try
                {
                    timeline = await _serverTagTimelineService.CreateServerTagTimelineAsync(
                        _userAccessor.User,
                        clientEnvironment,
                        timelineProperties);
                }
                catch (DBConcurrencyException ex)
                {
                    // A concurrency conflict while creating the tag timeline becomes a 409
                    // carrying the exception message.
                    return StatusCode(409, ex.Message);
                }
                // Only this branch sets the flag, so AutoTag timelines are returned with
                // isServerTagTimeline false.
                isServerTagTimeline = true;
            }
            else if (timelineResource.Schema?.Name == ChangeLogSchemas.AutoTag.Type.Name)
            {
                try
                {
                    timeline = await _serverAutoTagTimelineService.CreateServerAutoTagTimelineAsync(
                        _userAccessor.User,
                        clientEnvironment,
                        timelineProperties);
                }
                catch (DBConcurrencyException ex)
                {
                    return StatusCode(409, ex.Message);
                }
            }
            else
            {
                return StatusCode(400, "TimelineKey can be null only for timelines of schema Tag and AutoTag!");
            }
        }
        else
        {
            // The update lock waits up to 3 seconds. It is released in the finally block, which
            // runs on every exit from the try, including the 422 and 409 returns.
            var timelineLock =
                await _timelineLockService.LockTimelineForUpdateAsync(timelineResource.TimelineKey, TimeSpan.FromSeconds(3));
            try
            {
                // The schema is null when the request has no Schema or when CreateSchema yields
                // null; both cases lead to the 422 below.
                var changeLogSchema = timelineResource.Schema?.CreateSchema();
                var existingTimeline = await _timelineService.GetTimelineAsync(timelineResource.TimelineKey);
                if (existingTimeline is not null)
                {
                    // Republish is checked with == true, so a null value counts as false. An
                    // existing timeline that is not republished, or that the helper refuses for
                    // this user, is reported as a duplicate.
                    if (timelineResource.Republish == true
                        && _timelinesHandlerHelper.CanTimelineBeRepublished(existingTimeline, _userAccessor.User.UserId))
                    {
                        // A republish with an unsupported schema returns 422 before the old
                        // timeline is deleted.
                        if (changeLogSchema is null)
                        {
                            return StatusCode(422, "Unsupported schema.");
                        }

                        // After the delete, execution falls through to the normal create path and
                        // reuses the same key.
                        await _timelineService.DeleteTimelineAsync(timelineResource.TimelineKey, "Republish",
                            clientEnvironment);
                    }
                    else
                    {
                        ApplicationLog.WriteInfo($"Duplicate timeline: {clientEnvironment.ToJson()}," +
                                                 $"userId: {_userAccessor.User.UserId}," +
                                                 $"username: {_userAccessor.User.Username}," +
                                                 $"timelineKey: {timelineResource.TimelineKey}");
                        return StatusCode(409, "Timeline with the same key already exist.");
                    }
                }

                // This check covers keys with no existing timeline; the republish path already
                // returned 422 on a null schema before deleting anything.
                if (changeLogSchema is null)
                {
                    return StatusCode(422, "Unsupported schema.");
                }

                // The same client environment is passed in two argument positions, with null in
                // the second position.
                var createTimeline = CreateTimeline
                    .ServerMaster(
                        timelineResource.TimelineKey,
                        null,
                        clientEnvironment,
                        _userAccessor.User.UserId,
                        timelineResource.Name,
                        changeLogSchema,
                        timelineProperties,
                        clientEnvironment);
                timeline = await _timelineService.CreateTimelineAsync(createTimeline);
            }
            catch (DBConcurrencyException ex)
            {
                // Any DBConcurrencyException raised inside the try, including one from the create
                // call after the existence check passed, is logged and answered as a duplicate-key
                // 409.
                Profiler.Error(ex, "Duplicate timeline error.");
                ApplicationLog.WriteError(ex);
                ApplicationLog.WriteInfo($"Duplicate timeline: {clientEnvironment.ToJson()}," +
                                         $"userId: {_userAccessor.User.UserId}," +
                                         $"username: {_userAccessor.User.Username}," +
                                         $"timelineKey: {timelineResource.TimelineKey}");

                return StatusCode(409, "Timeline with the same key already exist.");
            }
            finally
            {
                timelineLock.Dispose();
            }
        }

        // The environment is looked up from the created timeline's EnvironmentId, so every success
        // path shares this step.
        var timelineEnvironment = await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId);

        // The response has no update state and includes user properties; isServerTagTimeline is
        // true only for timelines made through the Tag schema branch.
        return new ObjectResult(
            V3TimelineResource.Create(
                _uris,
                _userAccessor,
                _userAccessor.User,
                timeline,
                timelineEnvironment,
                updateState: null,
                propertyResource: V3TimelinePropertyResource.CreateDefault,
                isServerTagTimeline: isServerTagTimeline,
                includeUserProperties: true
                ));
    }
}
