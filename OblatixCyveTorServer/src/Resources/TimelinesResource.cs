using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// Protocol version 2: the timelines a user sees, each with its legacy id.
/// </summary>
public class TimelinesResource
{
    public IReadOnlyDictionary<string, string> Links { get; set; }

    public TimelineResource[] Timelines { get; set; }

    /// <summary>
    /// Legacy ids are fetched one timeline at a time, awaited in turn, so the resources keep the
    /// order of timelines.
    /// </summary>
    public static async Task<TimelinesResource> CreateAsync(IUris uris, int requestingUserId, Timeline[] timelines, IEnumerable<TimelineEnvironment> timelineEnvironments,
        Func<int, ServerUser> getUser, Func<string, bool> isLocked, Func<string, CancellationToken, Task<string>> getLegacyTimelineId, CancellationToken cancellationToken)
    {
        // ToDictionary throws when two environments share an EnvironmentId. A timeline without an
        // environment id is looked up under an empty string.
        var environments = timelineEnvironments.ToDictionary(e => e.Environment.EnvironmentId);
        var resources = new List<TimelineResource>();
        foreach (var timeline in timelines)
        {
            var legacyTimelineId = await getLegacyTimelineId(timeline.PublishKey, cancellationToken).ConfigureAwait(false);
            resources.Add(TimelineResource.Create(uris, requestingUserId, getUser(timeline.OwnerId), timeline,
                environments.GetValueOrDefault(timeline.EnvironmentId ?? ""), isLocked(timeline.TimelineKey), legacyTimelineId));
        }

        return new TimelinesResource
        {
            Links = new Dictionary<string, string> { ["self"] = uris.Timelines() },
            Timelines = resources.ToArray()
        };
    }
}
