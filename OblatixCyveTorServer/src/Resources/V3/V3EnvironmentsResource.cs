using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources.V3;

public class V3EnvironmentsResource
{
    public IReadOnlyDictionary<string, string> Links { get; init; }

    public V3EnvironmentGetResource[] Environments { get; init; }

    /// <summary>
    /// getOwner is called once per environment, also when OwnerId is null. The environments keep
    /// their order.
    /// </summary>
    public static V3EnvironmentsResource Create(IUris uris, TimelineEnvironment[] timelineEnvironments, Func<int?, ServerUser?> getOwner)
    {
        return new V3EnvironmentsResource
        {
            Links = new Dictionary<string, string> { ["self"] = uris.Environments() },
            Environments = timelineEnvironments.Select(e => V3EnvironmentGetResource.Create(uris, e, getOwner(e.OwnerId))).ToArray()
        };
    }
}
