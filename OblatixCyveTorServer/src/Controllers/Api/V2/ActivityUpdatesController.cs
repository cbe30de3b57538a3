/*
 * Handles a device's activity uploads for one timeline. GET checks read access and returns the
 * current update state, including whether the timeline is locked and its legacy id. POST takes a
 * per-timeline update lock for up to three seconds. It then checks that the caller owns the
 * timeline and that the client's current update key matches the stored one, turns the posted
 * activities into legacy changes, and saves them with the new update key and the client
 * environment. Both actions log failures with the route's timeline id and rethrow them.
 */
using System;
using System.Dynamic;
using System.Security;
using Oblatix.CyveTor.Server.LegacyTimelines;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Timelines.Legacy;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V2;

[Route("api/timelines/{timelineId}/activityUpdates")]
[Authorize]
public class ActivityUpdatesController : Controller
{
    private readonly ITimelineService _timelineService;
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
    private readonly TimelineLockService _timelineLockService;
    /// <summary>
    /// Turns a posted ActivityUpdatesResource into legacy changes plus a source id map for the
    /// timeline service.
    /// </summary>
    private readonly LegacyTimelineChangeGenerator _changeGenerator;
    /// <summary>
    /// Supplies the client address that POST writes into the client environment.
    /// </summary>
    private readonly IWebRequest _request;
    private readonly TimelineServiceHelper _timelineServiceHelper;
    private readonly LegacyTimelineDatabase _legacyTimelineDatabase;
    private readonly IUserAccessor _userAccessor;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly ErrorHelper _errorHelper;

    public ActivityUpdatesController(
        ITimelineService timelineService,
        TimelineEnvironmentDatabase timelineEnvironmentDatabase,
        TimelineLockService timelineLockService,
        LegacyTimelineChangeGenerator changeGenerator,
        IWebRequest request,
        TimelineServiceHelper timelineServiceHelper,
        LegacyTimelineDatabase legacyTimelineDatabase,
        IUserAccessor userAccessor,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        ErrorHelper errorHelper)
    {
        _timelineService = timelineService;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
        _timelineLockService = timelineLockService;
        _changeGenerator = changeGenerator;
        _request = request;
        _timelineServiceHelper = timelineServiceHelper;
        _legacyTimelineDatabase = legacyTimelineDatabase;
        _userAccessor = userAccessor;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _errorHelper = errorHelper;
    }

    [HttpGet]
    [ApiVersion(2)]
    public async Task<object> Get(string timelineId, CancellationToken cancellationToken)
    {
        try
        {
            // The route id is resolved through the legacy database, so an unknown id ends in
            // NotFoundException rather than a null result.
            var timeline = await _legacyTimelineDatabase.GetTimelineAsync(timelineId, cancellationToken);
            if (timeline == null)
            {
                throw new NotFoundException("Timeline does not exist: " + timelineId);
            }

            // The environment is fetched only when the timeline has one; otherwise null is passed
            // to GetDeviceDisplayName.
            var timelineEnvironment = timeline.EnvironmentId == null
                ? null
                : await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, cancellationToken);
            var hasAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(
                timeline.OwnerId,
                timeline.GetDeviceDisplayName(timelineEnvironment),
                timeline.EnvironmentId,
                TimelineAccessType.Read,
                cancellationToken);
            if (!hasAccess)
            {
                throw new SecurityException("Not allowed.");
            }

            // Reads the lock state without waiting for the lock or taking it.
            var isTimelineLocked = _timelineLockService.IsTimelineLocked(timeline.TimelineKey);
            var legacyTimelineId = await _legacyTimelineDatabase.GetLegacyTimelineIdAsync(timeline.PublishKey, cancellationToken);
            return UpdateStateResource.Create(timeline, isTimelineLocked, legacyTimelineId);
        }
        catch (Exception exception) when (!exception.IsCancelledBy(cancellationToken))
        {
            ApplicationLog.WriteError(await _errorHelper.CreateTimelineErrorMessageAsync(exception, timelineId, cancellationToken));
            throw;
        }
    }

    [HttpPost]
    [ApiVersion(2)]
    public async Task<IActionResult> Post(string timelineId, [FromBody] ActivityUpdatesResource activityUpdates)
    {
        try
        {
            // POST finds the timeline by the key in the body; the route's timelineId is used only
            // in log messages.
            var timelineKey = activityUpdates.TimelineKey;
            IDisposable timelineLock;
            // The lock is taken outside the inner try, so the finally below never disposes a lock
            // that was not obtained. A timeout, whether bare or wrapped in an AggregateException,
            // becomes a 409 after logging. No request token is passed here or below, so none of
            // these calls is cancelled when the client goes away.
            try
            {
                timelineLock = await _timelineLockService
                    .LockTimelineForUpdateAsync(timelineKey, TimeSpan.FromSeconds(3), CancellationToken.None);
            }
            catch (AggregateException e) when (e.InnerException is TimeoutException)
            {
                ApplicationLog.WriteError($"Timeline update lock timeout for timeline '{timelineId}'.");
                return StatusCode(409, "Activities for timeline are already being processed.");
            }
            catch (TimeoutException)
            {
                ApplicationLog.WriteError($"Timeline update lock timeout for timeline '{timelineId}'.");
                return StatusCode(409, "Activities for timeline are already being processed.");
            }

            // The finally releases the lock on every path out of this block, including the early
            // 409 and any exception.
            try
            {
                var timeline = await _timelineService.GetTimelineAsync(timelineKey, CancellationToken.None);
                // Only the owner may post updates, which is stricter than the read-access check in
                // Get.
                if (timeline.OwnerId != _userAccessor.User.UserId)
                {
                    throw new SecurityException("User is not timeline owner.");
                }

                // Acts as a compare-and-swap on the update key. If the stored key is "a" and the
                // client sends current "a" and new "b", the upload is saved and the stored key
                // becomes "b". Sending the same request again with current "a" then gets a 409,
                // and nothing is changed.
                if (timeline.DeviceUpdateState.UpdateKey != activityUpdates.CurrentUpdateKey)
                {
                    ApplicationLog.WriteInfo(
                        "Invalid activity update key for timeline {0}. Expected '{1}', but was '{2}'.",
                        timelineKey,
                        timeline.DeviceUpdateState.UpdateKey,
                        activityUpdates.CurrentUpdateKey);

                    return StatusCode(409, "Invalid activity update key.");
                }

                var legacyTimelineChanges = await _changeGenerator.CreateChangesAsync(timeline, activityUpdates, CancellationToken.None);
                var updateState = new DeviceUpdateState(activityUpdates.NewUpdateKey, activityUpdates.UpdateData);
                // A missing environment is replaced with an empty ExpandoObject so that the
                // dynamic assignment below has a target.
                if (activityUpdates.ClientEnvironment == null)
                {
                    activityUpdates.ClientEnvironment = new ExpandoObject();
                }

                // The server-side client address overwrites any deviceAddress the client sent.
                activityUpdates.ClientEnvironment.deviceAddress = _request.ClientAddress;

                // Saves the changes, the new update state, the source id map and the converted
                // environment in one call, and uses the timeline it returns for the response.
                timeline = await _timelineService.AddLegacyTimelineChangesAsync(
                    timeline,
                    legacyTimelineChanges.Changes,
                    null,
                    updateState,
                    legacyTimelineChanges.SourceIdMap,
                    SystemEnvironment.CreateFromLegacy(activityUpdates.ClientEnvironment),
                    CancellationToken.None);

                var legacyTimelineId = await _legacyTimelineDatabase.GetLegacyTimelineIdAsync(timeline.PublishKey, CancellationToken.None);
                // Reports the lock flag as false instead of asking the lock service.
                return new ObjectResult(UpdateStateResource.Create(timeline, false, legacyTimelineId));
            }
            finally
            {
                timelineLock.Dispose();
            }
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(await _errorHelper.CreateTimelineErrorMessageAsync(e, timelineId, CancellationToken.None));
            throw;
        }
    }
}
