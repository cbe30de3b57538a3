/*
 * Returns or deletes one timeline addressed by its key. GET loads the timeline with View access
 * and all sources, checks separately whether the user could edit it, and builds the shared
 * timeline resource. DELETE passes the key straight to the handler helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Timelines;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3;

[Route("api/timelines/{timelineKey}")]
[Authorize]
public class V3TimelineController : Controller
{
	private readonly TimelineHandlerHelper _timelineHandlerHelper;
	private readonly IUris _uris;
	private readonly IUserAccessor _userAccessor;
	private readonly TimelineServiceHelper _timelineServiceHelper;
	private readonly ServerTagTimelineService _serverTagTimelineService;

	public V3TimelineController(
		TimelineHandlerHelper timelineHandlerHelper,
		IUris uris,
		IUserAccessor userAccessor,
		TimelineServiceHelper timelineServiceHelper,
		ServerTagTimelineService serverTagTimelineService)
	{
		_timelineHandlerHelper = timelineHandlerHelper;
		_uris = uris;
		_userAccessor = userAccessor;
		_timelineServiceHelper = timelineServiceHelper;
		_serverTagTimelineService = serverTagTimelineService;
	}

	[HttpGet]
	[ApiVersion(3)]
	public async Task<object> Get(string timelineKey, bool includeAllPropertyValues, string? knownPropertyValueHashes, CancellationToken cancellationToken)
	{
		// All source types are loaded here, whereas the changes endpoint loads only the public
		// change log.
		var result = await _timelineHandlerHelper.GetTimelineAsync(timelineKey, TimelineAccessType.View, IncludeTimelineSourceType.All, cancellationToken);

		var isServerTagTimeline = _serverTagTimelineService.IsServerTagTimeline(result.Timeline);
		// Edit access is only queried for the response flag; it does not gate the read.
		var hasWriteAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(result.Timeline, result.TimelineEnvironment, TimelineAccessType.Edit, cancellationToken);
		// When includeAllPropertyValues is set, knownPropertyValueHashes is split on commas, so
		// "h1,h2" gives two hashes, and a missing parameter passes null. Otherwise the default
		// property builder is used and the hashes are ignored.
		return V3TimelineResource.Create(
			_uris,
			_userAccessor,
			result.Owner,
			result.Timeline,
			result.TimelineEnvironment,
			TimelineUpdateState.Get(result.IsUpdating),
			includeAllPropertyValues
				? V3TimelinePropertyResource.CreateWithAllPropertyValues(knownPropertyValueHashes?.Split(','))
				: V3TimelinePropertyResource.CreateDefault,
			isServerTagTimeline: isServerTagTimeline,
			hasWriteAccess: hasWriteAccess);
	}

	[HttpDelete]
	[ApiVersion(3)]
	public async Task Delete(string timelineKey)
	{
		// This action makes no owner or access check of its own, and it passes
		// CancellationToken.None, so a dropped request does not interrupt the delete.
		await _timelineHandlerHelper.DeleteTimelineAsync(timelineKey, CancellationToken.None);
	}
}
