/*
 * Serves the public change log of one timeline: GET returns the changes after a given change ID,
 * and POST appends a batch of changes. Both actions load the timeline through the handler helper
 * and query Edit access separately. Both answer with the same timeline resource. POST holds an
 * update lock on the key for the whole request, so its checks of last change ID, owner, schema and
 * environment and the write that follows all see one timeline state. Most conflicts come back as
 * 409 with a short message.
 */
using System;
using System.Data;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ClientEnvironmentHandling;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.DeviceConnection;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3;

using Shared = global::Oblatix.CyveTor.Shared;

[Route("api/timelines/{timelineKey}/changes")]
[Authorize]
public class V3TimelineChangesControllers : Controller
{
	private readonly TimelineHandlerHelper _timelineHandlerHelper;
	private readonly ITimelineService _timelineService;
	private readonly TimelineLockService _timelineLockService;
	/// <summary>
	/// Used only by POST, to fetch the environment record when the client's environment does not
	/// match the one loaded with the timeline.
	/// </summary>
	private readonly Shared.Timelines.Diagnostics.TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
	private readonly IUris _uris;
	private readonly IUserAccessor _userAccessor;
	/// <summary>
	/// Read only in POST, through GetSnapshot, to compare the configured environment ID with the
	/// timeline's.
	/// </summary>
	private readonly GlobalAppSettings _globalAppSettings;
	private readonly TimelineServiceHelper _timelineServiceHelper;
	private readonly ServerTagTimelineService _serverTagTimelineService;

	public V3TimelineChangesControllers(
		TimelineHandlerHelper timelineHandlerHelper,
		ITimelineService timelineService,
		TimelineLockService timelineLockService,
		Shared.Timelines.Diagnostics.TimelineEnvironmentDatabase timelineEnvironmentDatabase,
		IUris uris,
		IUserAccessor userAccessor,
		GlobalAppSettings globalAppSettings,
		TimelineServiceHelper timelineServiceHelper,
		ServerTagTimelineService serverTagTimelineService)
	{
		_timelineHandlerHelper = timelineHandlerHelper;
		_timelineService = timelineService;
		_timelineLockService = timelineLockService;
		_timelineEnvironmentDatabase = timelineEnvironmentDatabase;
		_uris = uris;
		_userAccessor = userAccessor;
		_globalAppSettings = globalAppSettings;
		_timelineServiceHelper = timelineServiceHelper;
		_serverTagTimelineService = serverTagTimelineService;
	}

	[HttpGet]
	[ApiVersion(3)]
	public async Task<IActionResult> Get(string timelineKey,
		string afterChangeId,
		int? maxChangeCount,
		System.Threading.CancellationToken cancellationToken)
	{
		TimelineChanges changes;
		try
		{
			// The page size is capped at 1000 and defaults to 1000 when omitted. For example,
			// maxChangeCount 5000 becomes 1000, and 50 stays 50.
			changes = await _timelineService.GetNewPublicChangesAsync(
				timelineKey,
				RandomSequence.Parse(afterChangeId),
				Math.Min(1000, maxChangeCount ?? 1000),
				cancellationToken);
		}
		catch (DBConcurrencyException e)
		{
			// A concurrency failure while reading is answered as 409 with the exception's own
			// message instead of propagating.
			return StatusCode(409, e.Message);
		}
		catch (TimelineNotFoundException)
		{
			// The service's not-found error is replaced by the server's NotFoundException, and the
			// original exception is not kept.
			throw new NotFoundException("Timeline does not exist.");
		}

		// View access is requested here, after the changes were read, using the timeline instance
		// the service returned with them.
		var result = await _timelineHandlerHelper.GetTimelineAsync(changes.Timeline, TimelineAccessType.View, IncludeTimelineSourceType.WithPublicChangeLog, cancellationToken);
		var isServerTagTimeline = _serverTagTimelineService.IsServerTagTimeline(result.Timeline);
		// Edit access is only queried for the response flag and does not stop the GET.
		var hasWriteAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(result.Timeline, result.TimelineEnvironment, TimelineAccessType.Edit, cancellationToken);
		// Unlike POST, this response carries the fetched changes and the actual updating state.
		return new ObjectResult(V3TimelineResource.Create(
			_uris,
			_userAccessor,
			result.Owner,
			result.Timeline,
			result.TimelineEnvironment,
			TimelineUpdateState.Get(result.IsUpdating),
			V3TimelinePropertyResource.CreateDefault,
			changes.Changes,
			isServerTagTimeline,
			hasWriteAccess));
	}

	[HttpPost]
	[ApiVersion(3)]
	public async Task<IActionResult> Post(string timelineKey, [FromBody] V3ChangesPostRequestResource changes)
	{
		IDisposable timelineLock;
		try
		{
			// The lock is keyed by timelineKey and waits at most 3 seconds. Every call in POST
			// passes CancellationToken.None, so a dropped request cancels neither the wait nor the
			// update.
			timelineLock = await _timelineLockService.LockTimelineForUpdateAsync(
				timelineKey,
				TimeSpan.FromSeconds(3),
				System.Threading.CancellationToken.None);
		}
		catch (TimeoutException)
		{
			// A timeout means another request held this key's lock for more than 3 seconds; it is
			// logged as an error and answered with 409.
			ApplicationLog.WriteError($"Timeline update lock timeout for timeline '{timelineKey}'.");
			return StatusCode(409, "Changes for timeline are already being processed.");
		}

		// The lock stays held until the response is built, covering the reload, all checks and the
		// write.
		using (timelineLock)
		{
			// The timeline is reloaded inside the lock, so the checks below see the same state
			// that AddChangesAsync extends.
			var getTimelineResult = await _timelineHandlerHelper.GetTimelineAsync(
				timelineKey,
				TimelineAccessType.EditLog,
				IncludeTimelineSourceType.WithPublicChangeLog,
				System.Threading.CancellationToken.None);

			if (getTimelineResult.Timeline.GetConnectionState() == TimelineConnectionStates.Disconnected)
			{
				ApplicationLog.WriteInfo($"Cannot add changes to disconnected timeline '{timelineKey}'.");
				return StatusCode(409, "Timeline is disconnected.");
			}

			// The client must name the current last change ID. Static Equals compares by value and
			// accepts null on either side, and the ?. in the log message shows the stored ID can
			// be null.
			if (!Equals(getTimelineResult.Timeline.GetLastChangeId(), RandomSequence.Parse(changes.ExpectedLastChangeId)))
			{
				ApplicationLog.WriteInfo(
					$"Invalid expected last change ID for timeline '{timelineKey}'. " +
					$"Expected '{changes.ExpectedLastChangeId}', but was " +
					$"'{getTimelineResult.Timeline.GetLastChangeId()?.Format()}'.");

				return StatusCode(409, "Invalid expected last change ID.");
			}

			// Only the owner may append changes, even when EditLog access was granted. A mismatch
			// throws instead of returning 409.
			if (getTimelineResult.Timeline.OwnerId != _userAccessor.User.UserId)
			{
				throw new SecurityException("User is not timeline owner.");
			}

			// A request without a schema, or whose schema yields none, gives null here and is
			// rejected unless the stored type is null too.
			if (!Equals(changes.Schema?.CreateSchema()?.Type, getTimelineResult.Timeline.Schema.Type))
			{
				return StatusCode(409, "Unsupported schema.");
			}

			// This check is optional: an empty or missing ExpectedEnvironmentId skips it.
			if (!string.IsNullOrEmpty(changes.ExpectedEnvironmentId) &&
				changes.ExpectedEnvironmentId != getTimelineResult.Timeline.EnvironmentId)
			{
				return StatusCode(409, "Invalid expected environment ID.");
			}

			var clientEnvironment = ClientEnvironmentHandling.HttpContextExtensions.GetClientEnvironment(HttpContext);

			// The source is re-enabled when the client is in the timeline's environment, or when
			// the timeline's environment is not the configured one. For example, with client A and
			// timeline B, configured B gives false and configured C gives true.
			var reenableSource =
				clientEnvironment.EnvironmentId == getTimelineResult.Timeline.EnvironmentId ||
				_globalAppSettings.GetSnapshot().GetEnvironmentEnvironmentId() != getTimelineResult.Timeline.EnvironmentId;

			// Every posted change is converted with CreateChange into an array before the write,
			// and the returned timeline is used for everything below.
			var newTimeline = await _timelineService.AddChangesAsync(
				getTimelineResult.Timeline,
				changes.Changes.Select(c => c.CreateChange()).ToArray(),
				null,
				clientEnvironment,
				reenableSource,
				System.Threading.CancellationToken.None);

			// The loaded environment record is reused when it matches the client's environment.
			// Otherwise the record for the updated timeline's environment ID is fetched.
			var newTimelineEnvironment = TimelineEnvironmentDatabase.EnvironmentsEqual(getTimelineResult.TimelineEnvironment?.Environment, clientEnvironment)
				? getTimelineResult.TimelineEnvironment
				: await _timelineEnvironmentDatabase.GetAsync(newTimeline.EnvironmentId, System.Threading.CancellationToken.None);

			var isServerTagTimeline = _serverTagTimelineService.IsServerTagTimeline(newTimeline);
			var hasWriteAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(newTimeline, newTimelineEnvironment, TimelineAccessType.Edit, System.Threading.CancellationToken.None);
			// The response reports the timeline as not updating and carries no change list.
			return new ObjectResult(V3TimelineResource.Create(
				_uris,
				_userAccessor,
				getTimelineResult.Owner,
				newTimeline,
				newTimelineEnvironment,
				TimelineUpdateState.Get(false),
				V3TimelinePropertyResource.CreateDefault,
				null,
				isServerTagTimeline,
				hasWriteAccess));
		}
	}
}
