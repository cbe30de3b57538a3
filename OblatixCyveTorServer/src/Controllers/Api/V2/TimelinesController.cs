/*
 * Exposes the version 2 timelines API for signed-in users. GET lists timelines that match the
 * query filters. POST publishes a timeline, first deleting an existing one with the same key when
 * the helper allows republishing. POST holds an update lock on the timeline key across the type
 * check, the optional delete and the create, and maps known conflicts to 409 responses. Only after
 * the lock is released does it load the timeline's environment for the response.
 */
using System.Data;
using Oblatix.CyveTor.Server.ClientEnvironmentHandling;
using Oblatix.CyveTor.Server.LegacyTimelines;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Timelines.Legacy;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V2;

using Shared = global::Oblatix.CyveTor.Shared;

[Route("api/timelines")]
[Authorize]
public class TimelinesController : Controller
{
    private readonly ITimelineService _timelineService;
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
    private readonly TimelineLockService _timelineLockService;
    private readonly IWebRequest _request;
    private readonly TimelinesHandlerHelper _timelinesHandlerHelper;
    private readonly IUris _uris;
    private readonly IUserAccessor _userAccessor;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly LegacyTimelineDatabase _legacyTimelineDatabase;

    public TimelinesController(
        ITimelineService timelineService,
        TimelineEnvironmentDatabase timelineEnvironmentDatabase,
        TimelineLockService timelineLockService,
        IWebRequest request,
        TimelinesHandlerHelper timelinesHandlerHelper,
        LegacyTimelineDatabase legacyTimelineDatabase,
        IUris uris,
        IUserAccessor userAccessor,
        IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _timelineService = timelineService;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
        _timelineLockService = timelineLockService;
        _request = request;
        _timelinesHandlerHelper = timelinesHandlerHelper;
        _uris = uris;
        _userAccessor = userAccessor;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _legacyTimelineDatabase = legacyTimelineDatabase;
    }

    [HttpGet]
    [ApiVersion(2)]
    public async Task<TimelinesResource> Get(
        string? timelineKey,
        bool ownedOnly,
        string?[]? environmentId,
        string? schemaName,
        CancellationToken cancellationToken)
    {
        // Filtering by key, ownership, environments and schema is left to the helper, with all
        // source types included.
        var timelines = await _timelinesHandlerHelper.GetTimelinesAsync(
            timelineKey,
            ownedOnly,
            environmentId,
            schemaName,
            IncludeTimelineSourceType.All,
            cancellationToken);

        // Lock status and legacy ids are supplied as callbacks, which the resource calls with a
        // timeline id or a publish key; user lookups index the Users collection returned with the
        // timelines.
        return await TimelinesResource.CreateAsync(
            _uris,
            _userAccessor.User.UserId,
            timelines.Timelines.ToArray(),
            timelines.TimelineEnvironments,
            userId => timelines.Users[userId],
            timelineId => _timelineLockService.IsTimelineLocked(timelineId!),
            (publishKey, cancellationToken) => _legacyTimelineDatabase.GetLegacyTimelineIdAsync(publishKey, cancellationToken),
            cancellationToken);
    }

    [HttpPost]
    [ApiVersion(2)]
    public async Task<IActionResult> Post([FromBody] TimelineResource timelineResource)
    {
        // Both the update key and the update data become null when the request carries no
        // UpdateState.
        var deviceUpdateState = new DeviceUpdateState(
            timelineResource.UpdateState?.UpdateKey,
            timelineResource.UpdateState?.UpdateData);

        // This check sits outside the try, so its exception is not turned into a 409 and
        // propagates from the action.
        if (timelineResource.ClientEnvironment == null)
        {
            throw new InvalidOperationException($"{nameof(timelineResource.ClientEnvironment)} can not be null.");
        }

        // The device address reported by the client is replaced with the address the server sees
        // for this request.
        timelineResource.ClientEnvironment.deviceAddress = _request.ClientAddress;

        Timeline timeline;

        // The lock waits up to three seconds. It and every call inside it get
        // CancellationToken.None, so a client disconnect cannot cancel them between the republish
        // delete and the create. Disposal releases the lock on every path out, including the 409
        // and 422 returns.
        using (var timelineLock = await _timelineLockService.LockTimelineForUpdateAsync(timelineResource.TimelineKey, TimeSpan.FromSeconds(3), CancellationToken.None))
        {
            try
            {
                // The schema is looked up from the pair of legacy type name and generic type name.
                var schema = LegacyTimelineTypeSchemaMap.GetSchema(
                    timelineResource.TimelineType.TypeName, timelineResource.TimelineType.GenericTypeName);

                // An unknown type pair returns 422 before any republish delete runs, so the old
                // timeline stays.
                if (schema == null)
                {
                    return StatusCode(422, "Invalid timeline type or generic type " +
                                           $"('{timelineResource.TimelineType.TypeName}', '{timelineResource.TimelineType.GenericTypeName}'.");
                }

                var legacyTimeline = await _timelineService.GetTimelineAsync(timelineResource.TimelineKey, CancellationToken.None);

                // An existing timeline that the helper refuses to republish is kept, and the
                // create below still runs; a duplicate-key failure there ends in the
                // DBConcurrencyException branch.
                if (legacyTimeline != null && _timelinesHandlerHelper.CanTimelineBeRepublished(legacyTimeline, _userAccessor.User.UserId))
                {
                    // The delete is recorded with the reason "Republish" and with the environment
                    // built from the client's legacy environment.
                    await _timelineService.DeleteTimelineAsync(timelineResource.TimelineKey, "Republish", SystemEnvironment.CreateFromLegacy(timelineResource.ClientEnvironment), CancellationToken.None);
                }

                // The new master timeline is owned by the current user and starts with no
                // properties and an empty dictionary.
                var timelineBase = CreateTimeline.MasterWithActivitiesUpdateProtocol(
                    timelineResource.TimelineKey,
                    _userAccessor.User.UserId,
                    timelineResource.Name,
                    schema,
                    Array.Empty<TimelineProperty>(),
                    deviceUpdateState,
                    new Dictionary<int, string>(),
                    null,
                    SystemEnvironment.CreateFromLegacy(timelineResource.ClientEnvironment));

                timeline = await _timelineService.CreateTimelineAsync(timelineBase, CancellationToken.None);
            }
            catch (InvalidOperationException exception)
            {
                // An InvalidOperationException from the lookup, the delete or the create is
                // reported as an environment id that another user already holds. The error is
                // logged along with the caller's environment, user id and username.
                Shared.Profiling.Profiler.Error(exception, "Duplicate environment error.");
                ApplicationLog.WriteError(exception);
                ApplicationLog.WriteInfo("Duplicate environment error: " + this.HttpContext.GetClientEnvironment()?.ToJson() + "," +
                                      $"userId: {_userAccessor.User.UserId}," +
                                      "username: " + _userAccessor.User.Username
                );
                return StatusCode(409, "Environment with the same id from other user already exist.");
            }
            catch (DBConcurrencyException exception)
            {
                // A DBConcurrencyException maps to 409 for a timeline key this user has already
                // used, with the same logging.
                Shared.Profiling.Profiler.Error(exception, "Duplicate timeline error.");
                ApplicationLog.WriteError(exception);
                ApplicationLog.WriteInfo("Duplicate timeline error: " + this.HttpContext.GetClientEnvironment()?.ToJson() + "," +
                                     $"userId: {_userAccessor.User.UserId}," +
                                     "username: " + _userAccessor.User.Username
                );
                return StatusCode(409, "Timeline with the same key from same user already exist.");
            }
        }

        // This runs after the lock is released, and timeline is assigned by this point because
        // every catch path has already returned.
        var timelineEnvironment = await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, CancellationToken.None);

        return new ObjectResult(TimelineResource.Create(
            _uris, _userAccessor.User.UserId, _userAccessor.User, timeline, timelineEnvironment, false));
    }
}
