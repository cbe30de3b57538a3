/*
 * Builds the answer that lists timelines. Each timeline becomes a V3TimelineResource, with its
 * environment looked up by id. The caller's functions decide the owner, the update state, the
 * server tag flag and content access. Write access is set only on timelines that the current user
 * owns.
 */
using Oblatix.CyveTor.Server.Controllers.Api;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// The timelines a user sees, each flagged as being updated, as a server tag timeline, and with
/// whether the user may use its content.
/// </summary>
public class V3TimelinesResource
{
    public IReadOnlyDictionary<string, string> Links { get; init; }

    public V3TimelineResource[] Timelines { get; init; }

    public static V3TimelinesResource Create(IUris uris, IUserAccessor userAccessor, IEnumerable<Timeline> timelines, IEnumerable<TimelineEnvironment> timelineEnvironments,
        Func<TimelineProperty, V3TimelinePropertyResource> propertyResource, Func<int, ServerUser> getUser, Func<string, bool> isLocked,
        Func<string, bool> isServerTagTimeline, Func<string, bool> hasContentAccess)
    {
        // ToDictionary throws if two environments have the same id. A timeline whose environment
        // is not present gets null, and so it has no device name.
        var environments = timelineEnvironments.ToDictionary(e => e.Environment.EnvironmentId);
        return new V3TimelinesResource
        {
            Links = new Dictionary<string, string> { ["self"] = uris.Timelines() },
            Timelines = timelines.Select(t =>
            {
                // Changes are left out (null) in the list, and the update state comes from whether
                // the timeline's key is locked.
                var resource = V3TimelineResource.Create(uris, userAccessor, getUser(t.OwnerId), t, environments.GetValueOrDefault(t.EnvironmentId),
                    TimelineUpdateState.Get(isLocked(t.TimelineKey)), propertyResource, null, isServerTagTimeline(t.TimelineKey), t.OwnerId == userAccessor.User.UserId);
                // Set after Create, which leaves it null, so only list entries carry it.
                resource.HasContentAccess = hasContentAccess(t.TimelineKey);
                return resource;
            }).ToArray()
        };
    }
}
