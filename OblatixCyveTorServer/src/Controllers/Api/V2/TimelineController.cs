/*
 * Reads, deletes and renames timelines addressed by their legacy id in the route, and each action
 * resolves that id through LegacyTimelineDatabase first. GET leaves loading and the read-access
 * check to TimelineHandlerHelper, asking for all source types. It then builds a TimelineResource
 * with the caller's user id and the legacy id. DELETE does nothing when the id is unknown. PATCH
 * changes only the device display name, after a write-access check, and logs and rethrows any
 * failure with the timeline id.
 */
using System.Security;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Timelines.Legacy;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V2;

[Route("api/timelines/{timelineId}")]
[Authorize]
public class TimelineController : Controller
{
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
    private readonly TimelineServiceHelper _timelineServiceHelper;
    private readonly TimelineHandlerHelper _timelineHandlerHelper;
    private readonly LegacyTimelineDatabase _legacyTimelineDatabase;
    private readonly IUris _uris;
    private readonly IUserAccessor _userAccessor;
    private readonly ErrorHelper _errorHelper;

    public TimelineController(
        TimelineEnvironmentDatabase timelineEnvironmentDatabase,
        TimelineServiceHelper timelineServiceHelper,
        TimelineHandlerHelper timelineHandlerHelper,
        LegacyTimelineDatabase legacyTimelineDatabase,
        IUris uris,
        IUserAccessor userAccessor,
        ErrorHelper errorHelper)
    {
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
        _timelineServiceHelper = timelineServiceHelper;
        _timelineHandlerHelper = timelineHandlerHelper;
        _legacyTimelineDatabase = legacyTimelineDatabase;
        _uris = uris;
        _userAccessor = userAccessor;
        _errorHelper = errorHelper;
    }
        
    [HttpGet]
    [ApiVersion(2)]
    public async Task<object> Get(string timelineId, CancellationToken cancellationToken)
    {
        var timeline = await _legacyTimelineDatabase.GetTimelineAsync(timelineId, cancellationToken);
        var getTimelineResult =  await _timelineHandlerHelper.GetTimelineAsync(timeline, TimelineAccessType.Read, IncludeTimelineSourceType.All, cancellationToken);
        // The legacy id is looked up from the PublishKey of the timeline the helper returned. The
        // current user's id is passed alongside the owner the helper reports.
        return TimelineResource.Create(_uris, _userAccessor.User.UserId, getTimelineResult.Owner, getTimelineResult.Timeline, getTimelineResult.TimelineEnvironment, getTimelineResult.IsUpdating, await _legacyTimelineDatabase.GetLegacyTimelineIdAsync(getTimelineResult.Timeline.PublishKey, cancellationToken));
    }
        
    [HttpDelete]
    [ApiVersion(2)]
    public async Task Delete(string timelineId)
    {
        var timeline = await _legacyTimelineDatabase.GetTimelineAsync(timelineId, CancellationToken.None);
        // An unknown id deletes nothing and the request still completes normally, so a repeated
        // DELETE of the same id also succeeds.
        if (timeline != null)
        {
            await _timelineHandlerHelper.DeleteTimelineAsync(timeline.TimelineKey, CancellationToken.None);
        }
    }
        
    [HttpPatch]
    [ApiVersion(2)]
    public async Task Patch(string timelineId, [FromBody] UpdateTimelineResource updateTimeline)
    {
        try
        {
            var timeline = await _legacyTimelineDatabase.GetTimelineAsync(timelineId, CancellationToken.None);
            if (timeline == null)
            {
                throw new NotFoundException($"Timeline does not exist: {timelineId}");
            }

            // A timeline with no environment has no device display name to change, so the patch
            // returns before the access check and changes nothing.
            if (timeline.EnvironmentId == null)
            {
                return;
            }

            var timelineEnvironment = await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, CancellationToken.None);
            var hasAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(
                timeline.OwnerId,
                timeline.GetDeviceDisplayName(timelineEnvironment),
                timeline.EnvironmentId,
                TimelineAccessType.Write,
                CancellationToken.None);

            // PATCH requires Write access, whereas GET asks only for Read.
            if (!hasAccess)
            {
                throw new SecurityException("Not allowed.");
            }
            
            // A null value means the name stays unchanged. An empty string clears the name,
            // because it is stored as null.
            if (updateTimeline.UpdateDeviceDisplayName != null)
            {
                var deviceDisplayName = updateTimeline.UpdateDeviceDisplayName == string.Empty
                    ? null
                    : updateTimeline.UpdateDeviceDisplayName;
                // The name is written only when it differs. Through ?., a missing environment
                // record counts as having no name. So clearing the name of a missing record writes
                // nothing, while a non-empty name goes to CreateOrUpdateDeviceDisplayNameAsync.
                if (timelineEnvironment?.DeviceDisplayName != deviceDisplayName)
                {
                    await _timelineEnvironmentDatabase.CreateOrUpdateDeviceDisplayNameAsync(
                        timeline.EnvironmentId,
                        deviceDisplayName,
                        timeline.OwnerId,
                        timeline.Source != null,
                        CancellationToken.None);
                }
            }
        }
        catch (Exception e)
        {
            // The failure is logged with the route's timeline id, and the bare throw rethrows it
            // unchanged.
            ApplicationLog.WriteError(await _errorHelper.CreateTimelineErrorMessageAsync(e, timelineId, CancellationToken.None));
            throw;
        }
    }
}
