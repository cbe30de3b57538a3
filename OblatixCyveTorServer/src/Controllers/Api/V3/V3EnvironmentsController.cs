/*
 * Exposes timeline environments for the current user in three ways: listing them, fetching one by
 * id, and moving owned timelines from one environment to another. Both reads use
 * GetAllAndAccessibleTimelineEnvironmentsAsync. Its first item holds every environment the
 * timeline helper reports. Its second holds only the environments referenced by the returned
 * timelines. The POST resolves the new system environment and creates or updates its record. It
 * then copies over the old device name, repoints screenshots, and moves each matching timeline
 * under a lock. Finally it returns the resulting environment with its owner.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using System.Security;
using Oblatix.CyveTor.Server.ClientEnvironmentHandling;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3
{
    [Route("api/environments")]
    [Authorize]
    public class V3EnvironmentsController : Controller
    {
        private readonly TimelinesHandlerHelper _timelinesHandlerHelper;
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly ITimelineService _timelineService;
        private readonly IUris _uris;
        private readonly TimelineLockService _timelineLockService;
        private readonly IUserAccessor _userAccessor;
        private readonly ScreenshotsDatabase _screenshotsDatabase;
        private readonly IUserDatabase _userDatabase;

        public V3EnvironmentsController(TimelinesHandlerHelper timelinesHandlerHelper, TimelineEnvironmentDatabase timelineEnvironmentDatabase, ITimelineService timelineService, IUris uris, TimelineLockService timelineLockService, IUserAccessor userAccessor, ScreenshotsDatabase screenshotsDatabase, IUserDatabase userDatabase)
        {
            _timelinesHandlerHelper = timelinesHandlerHelper;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _timelineService = timelineService;
            _uris = uris;
            _timelineLockService = timelineLockService;
            _userAccessor = userAccessor;
            _screenshotsDatabase = screenshotsDatabase;
            _userDatabase = userDatabase;
        }

        [HttpGet]
        [ApiVersion(3)]
        public async Task<V3EnvironmentsResource> Get(bool ownedOnly, CancellationToken cancellationToken)
        {
            // Only the second item is listed, meaning environments that some returned timeline
            // points at. With ownedOnly=true, the helper is asked for owned timelines only.
            var ownedEnvironments = (await GetAllAndAccessibleTimelineEnvironmentsAsync(ownedOnly, cancellationToken)).Item2;
            var usersArray = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
            // ToDictionary throws on a duplicate user id. The lambda below indexes this dictionary
            // directly. An owner id missing from the user list therefore throws, and a null owner
            // id maps to a null user.
            var users = usersArray.ToDictionary(u => u.UserId);
            return V3EnvironmentsResource.Create(_uris, ownedEnvironments, uId => uId == null ? null : users[uId.Value]);
        }

        [Route("{environmentId}")]
        [HttpGet]
        [ApiVersion(3)]
        public async Task<V3EnvironmentGetResource> Get(string environmentId, CancellationToken cancellationToken)
        {
            // Passing false considers every visible timeline, not only owned ones.
            var environmentsTuple = await GetAllAndAccessibleTimelineEnvironmentsAsync(false, cancellationToken);

            // The lookup ignores case. An unknown id gives NotFoundException. An id that exists
            // but is not referenced by any of the user's timelines fails the second check and
            // gives SecurityException.
            var environment = environmentsTuple.Item1.FirstOrDefault(x => x.Environment.EnvironmentId.EqualsIgnoringCase(environmentId));
            if (environment == null)
                throw new NotFoundException("Environment does not exist: " + environmentId);

            var ownedEnvironment = environmentsTuple.Item2.FirstOrDefault(x => x.Environment.EnvironmentId.EqualsIgnoringCase(environmentId));
            if (ownedEnvironment == null)
                throw new SecurityException("Not allowed.");

            ServerUser user = null;
            if (environment.OwnerId.HasValue)
                user = await _userDatabase.GetUserAsync(environment.OwnerId.Value);

            return V3EnvironmentGetResource.Create(_uris, environment,user);
        }

        [HttpPost]
        [ApiVersion(3)]
        public async Task<V3EnvironmentGetResource> Post([FromBody] V3EnvironmentPostResource environmentReplaceResource)
        {
            // The true in second position is the same argument that
            // GetAllAndAccessibleTimelineEnvironmentsAsync fills from ownedOnly.
            // CancellationToken.None means this read does not stop when the request is aborted.
            var tuple = await _timelinesHandlerHelper.GetTimelinesAsync(null, true, null, null,
                IncludeTimelineSourceType.All, CancellationToken.None);
            var ownedTimelinesWithReplacingEnvironmentId = tuple.Timelines
                .Where(x => x.EnvironmentId.EqualsIgnoringCase(environmentReplaceResource.ReplaceEnvironmentId))
                .ToArray();

            if (!ownedTimelinesWithReplacingEnvironmentId.Any())
                throw new NotFoundException("Owned timeline with environment does not exists: " + environmentReplaceResource.ReplaceEnvironmentId);

            var clientEnvironment = HttpContext.GetClientEnvironment();
            SystemEnvironment systemEnvironment;
            // When the body carries no environment map, the caller's own client environment
            // becomes the target. Otherwise the target is built from the posted key/value pairs.
            // Either way, the new id is read from its "environmentId" entry.
            if (environmentReplaceResource.Environment == null)
                systemEnvironment = clientEnvironment;
            else
            {
                systemEnvironment = new SystemEnvironment();
                environmentReplaceResource.Environment.Each(kv => systemEnvironment.Add(kv.Key, kv.Value));
            }

            // The old record is read before the create/update, so its device display name is still
            // available to copy onto the new record.
            var replacementTimelineEnvironment = await _timelineEnvironmentDatabase.GetAsync(environmentReplaceResource.ReplaceEnvironmentId);

            // Create new TimelineEnvironment record or update current with system environment
            var timelineEnvironment =
                await _timelineEnvironmentDatabase.CreateOrUpdateSystemEnvironmentAsync(systemEnvironment, _userAccessor.User.UserId);
            if (timelineEnvironment == null)
                throw new InvalidOperationException("Error updating system environment.");

            // Assign device name from replaced system environment if exists
            if (replacementTimelineEnvironment?.DeviceDisplayName != null)
                timelineEnvironment = await _timelineEnvironmentDatabase.CreateOrUpdateDeviceDisplayNameAsync(
                    systemEnvironment["environmentId"], replacementTimelineEnvironment.DeviceDisplayName, _userAccessor.User.UserId);

            // Update owned screenshots
            await _screenshotsDatabase.ReplaceEnvironmentAsync(_userAccessor.User.UserId.ToString(),
                environmentReplaceResource.ReplaceEnvironmentId, systemEnvironment["environmentId"]);

            // Update timelines
            foreach (var ownedTimeline in ownedTimelinesWithReplacingEnvironmentId)
            {
                // Each timeline is locked with a three-second timeout. Disposing the lock at the
                // end of the using block releases it.
                using (var timelineLock =
                    await _timelineLockService.LockAndGetTimelineForUpdateAsync(ownedTimeline.TimelineKey, TimeSpan.FromSeconds(3)).ConfigureAwait(false))
                {
                    // The check is repeated under the lock because the timeline may have changed
                    // since the unlocked read above. Only timelines still on the old id are moved.
                    if (timelineLock.Timeline.EnvironmentId.EqualsIgnoringCase(environmentReplaceResource.ReplaceEnvironmentId))
                        await _timelineService.SetHomeEnvironmentAsync(timelineLock.Timeline, systemEnvironment["environmentId"], false, clientEnvironment);
                }
            }

            ServerUser user = null;
            if (timelineEnvironment.OwnerId.HasValue)
                user = await _userDatabase.GetUserAsync(timelineEnvironment.OwnerId.Value);
            return V3EnvironmentGetResource.Create(_uris, timelineEnvironment, user);
        }

        /// <summary>
        /// Item1 holds every environment keyed by id. ToDictionary uses the default case-sensitive
        /// comparer and throws on a duplicate id. Indexing by each timeline's EnvironmentId throws
        /// if that id is missing. Distinct removes repeats because the dictionary hands back one
        /// instance per key. Example: timelines A and B on E1 and C on E2 give Item2 = [E1, E2].
        /// </summary>
        private async Task<Tuple<TimelineEnvironment[], TimelineEnvironment[]>> GetAllAndAccessibleTimelineEnvironmentsAsync(bool ownedOnly, CancellationToken cancellationToken)
        {
            var tuple = await _timelinesHandlerHelper.GetTimelinesAsync(null, ownedOnly, null, null,
                IncludeTimelineSourceType.All, cancellationToken);
            var environmentsDic = tuple.TimelineEnvironments.ToDictionary(x => x.Environment.EnvironmentId);

            var accessibleEnvironments = tuple.Timelines
                .Select(t => environmentsDic[t.EnvironmentId])
                .Distinct()
                .ToArray();

            var environments = environmentsDic.Values.ToArray();
            return Tuple.Create(environments, accessibleEnvironments);
        }
    }
}
