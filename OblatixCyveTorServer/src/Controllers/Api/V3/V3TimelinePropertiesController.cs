/*
 * Applies a batch of property sets and deletes to one timeline. The request is validated and
 * turned into a TimelinePropertyUpdates value before any lock is taken, so malformed input fails
 * without waiting. The timeline is then locked for up to 10 seconds and reloaded with EditLog
 * access. It is checked against the client's timestamp and the owner, and the updates are written
 * through the instance the lock returned. The response is the shared timeline resource built with
 * the default property builder.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Security;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3;

[Route("api/timelines/{timelineKey}/properties")]
[Authorize]
public class V3TimelinePropertiesController : Controller
{
	private readonly TimelineHandlerHelper _timelineHandlerHelper;
	private readonly ITimelineService _timelineService;
	private readonly TimelineLockService _timelineLockService;
	private readonly IUris _uris;
	private readonly IUserAccessor _userAccessor;
	private readonly TimelineServiceHelper _timelineServiceHelper;
	private readonly ServerTagTimelineService _serverTagTimelineService;

	public V3TimelinePropertiesController(
		TimelineHandlerHelper timelineHandlerHelper,
		ITimelineService timelineService,
		TimelineLockService timelineLockService,
		IUris uris,
		IUserAccessor userAccessor,
		TimelineServiceHelper timelineServiceHelper,
		ServerTagTimelineService serverTagTimelineService)
	{
		_timelineHandlerHelper = timelineHandlerHelper;
		_timelineService = timelineService;
		_timelineLockService = timelineLockService;
		_uris = uris;
		_userAccessor = userAccessor;
		_timelineServiceHelper = timelineServiceHelper;
		_serverTagTimelineService = serverTagTimelineService;
	}

	[HttpPost]
	[ApiVersion(3)]
	public async Task<V3TimelineResource> Post(string timelineKey, [FromBody] V3TimelinePropertiesPostRequestResource propertyUpdatesResource)
	{
		// The timestamp is required because it is compared with the stored timeline timestamp
		// below.
		if (string.IsNullOrEmpty(propertyUpdatesResource.Timestamp))
		{
			throw new ValidationException("No timestamp provided.");
		}
		if (!propertyUpdatesResource.Properties.Any())
		{
			throw new ValidationException("No property updates provided.");
		}

		// Each Set or Delete returns a value that replaces this variable, so updates accumulate in
		// request order.
		var propertyUpdates = TimelinePropertyUpdates.Empty;

		foreach (var propertyUpdate in propertyUpdatesResource.Properties)
		{
			// The action is matched case-insensitively: null means set, and "delete" in any casing
			// means delete. Anything else, including an empty string, falls through to the throw.
			var parsedAction = propertyUpdate.Action?.ToLowerInvariant();
			switch (parsedAction)
			{
				case null:
					propertyUpdates = propertyUpdates.Set(
						propertyUpdate.Name,
						propertyUpdate.Value,
						propertyUpdate.ValueHash,
						true);
					// continue skips the throw below, so only unmatched actions reach it.
					continue;
				case "delete":
					propertyUpdates = propertyUpdates.Delete(propertyUpdate.Name);
					continue;
			}
			throw new ValidationException("Invalid property update action '" + propertyUpdate.Action + "'");
		}

		// Unlike the changes endpoint, a lock timeout is not caught here. The lock also carries
		// the timeline instance that is later written.
		using var timelineLock = await _timelineLockService.LockAndGetTimelineForUpdateAsync(
			timelineKey,
			TimeSpan.FromSeconds(10),
			System.Threading.CancellationToken.None);

		// This reload supplies the timestamp, owner, environment and owner resource; the write
		// itself uses timelineLock.Timeline.
		var getTimelineResult = await _timelineHandlerHelper.GetTimelineAsync(
			timelineKey,
			TimelineAccessType.EditLog,
			IncludeTimelineSourceType.All,
			System.Threading.CancellationToken.None);

		// The timestamp is parsed and compared only after the lock is taken. A mismatch raises
		// ConcurrencyValidationException with InvalidTimestamp rather than a plain 409.
		if (!RandomSequence.Parse(propertyUpdatesResource.Timestamp).Equals(
			getTimelineResult.Timeline.Timestamp))
		{
			throw new ConcurrencyValidationException(
				"Timeline timestamp different than provided timestamp.",
				TimelineConcurrencyErrorCodes.InvalidTimestamp);
		}

		// Only the owner may change properties, even when EditLog access was granted.
		if (getTimelineResult.Timeline.OwnerId != _userAccessor.User.UserId)
		{
			throw new SecurityException("User is not timeline owner.");
		}

		// Updates go to the locked timeline, while the environment for the access check and
		// response still comes from getTimelineResult.
		var timeline = await _timelineService.SetPropertyUpdatesAsync(
			timelineLock.Timeline,
			propertyUpdates,
			System.Threading.CancellationToken.None);

		var isServerTagTimeline = _serverTagTimelineService.IsServerTagTimeline(timeline);
		var hasWriteAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(timeline, getTimelineResult.TimelineEnvironment, TimelineAccessType.Edit, System.Threading.CancellationToken.None);
		return V3TimelineResource.Create(
			_uris,
			_userAccessor,
			getTimelineResult.Owner,
			timeline,
			getTimelineResult.TimelineEnvironment,
			TimelineUpdateState.Get(false),
			V3TimelinePropertyResource.CreateDefault,
			isServerTagTimeline: isServerTagTimeline,
			hasWriteAccess: hasWriteAccess);
	}
}
