using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// A device: what its client tells of it, the name its owner gave it, and its owner.
/// </summary>
public class V3EnvironmentGetResource
{
    public IReadOnlyDictionary<string, string> Links { get; init; }

    public string EnvironmentId { get; init; }

    public IReadOnlyDictionary<string, string> Environment { get; init; }

    public string? DeviceDisplayName { get; init; }

    public int? OwnerId { get; init; }

    public string? OwnerUsername { get; init; }

    /// <summary>
    /// The id is escaped in the self link, e.g. "a b" gives {environments uri}/a%20b. Environment
    /// is a copied dictionary. A null owner gives a null OwnerUsername.
    /// </summary>
    public static V3EnvironmentGetResource Create(IUris uris, TimelineEnvironment timelineEnvironment, ServerUser? owner)
    {
        var environmentId = timelineEnvironment.Environment.EnvironmentId;
        return new V3EnvironmentGetResource
        {
            Links = new Dictionary<string, string> { ["self"] = uris.Environments() + "/" + Uri.EscapeDataString(environmentId) },
            EnvironmentId = environmentId,
            Environment = timelineEnvironment.Environment.ToDictionary(kv => kv.Key, kv => kv.Value),
            DeviceDisplayName = timelineEnvironment.DeviceDisplayName,
            OwnerId = timelineEnvironment.OwnerId,
            OwnerUsername = owner?.Username
        };
    }
}
