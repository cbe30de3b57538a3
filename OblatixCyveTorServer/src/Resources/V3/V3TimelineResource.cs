/*
 * Carries one timeline in both directions. A client fills in the key, name, schema, properties and
 * republish flag to create a timeline, and Create fills in the rest from a stored Timeline for
 * answers. Create builds the link set from the timelines URI and the escaped key. It maps each
 * property through the function it is given, so the caller decides whether values are sent, and it
 * maps any changes it is given. IsOwner depends on the current user, and the owner's names depend
 * on includeUserProperties.
 */
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// A timeline: to create one (key, name, schema, properties, republish), and as the server answers.
/// </summary>
public class V3TimelineResource
{
    /// <summary>
    /// In answers these are the self, changes and properties links; the last two are the self link
    /// with a path suffix.
    /// </summary>
    public IReadOnlyDictionary<string, string>? Links { get; set; }

    public string? TimelineKey { get; set; }

    public string? Name { get; set; }

    public V3SchemaResource? Schema { get; set; }

    public V3TimelinePropertyResource[]? Properties { get; set; }

    public bool? Republish { get; set; }

    public int OwnerId { get; set; }

    public bool IsOwner { get; set; }

    public string? OwnerUsername { get; set; }

    public string? OwnerDisplayName { get; set; }

    public string? EnvironmentId { get; set; }

    /// <summary>
    /// Taken from the environment's display name, else from its "deviceName" entry; null when no
    /// environment is passed in.
    /// </summary>
    public string? DeviceName { get; set; }

    /// <summary>
    /// Set by the caller; the list answer derives it from whether the timeline is locked.
    /// </summary>
    public string? UpdateState { get; set; }

    public string? Timestamp { get; set; }

    /// <summary>
    /// Null when the timeline has no last change id.
    /// </summary>
    public string? LastChangeId { get; set; }

    /// <summary>
    /// The name of the timeline's connection state enum value.
    /// </summary>
    public string? ConnectionState { get; set; }

    /// <summary>
    /// Null unless the caller passes changes; the list answer never does.
    /// </summary>
    public V3ChangeResource[]? Changes { get; set; }

    public bool IsServerTagTimeline { get; set; }

    public bool HasWriteAccess { get; set; }

    /// <summary>
    /// In a list: whether the user may read the timeline's content.
    /// </summary>
    public bool? HasContentAccess { get; set; }

    /// <summary>
    /// With includeUserProperties the owner's user name and display name come too.
    /// </summary>
    public static V3TimelineResource Create(IUris uris, IUserAccessor userAccessor, ServerUser owner, Timeline timeline, TimelineEnvironment? timelineEnvironment,
        string? updateState, Func<TimelineProperty, V3TimelinePropertyResource> propertyResource, Change[]? changes = null,
        bool isServerTagTimeline = false, bool hasWriteAccess = false, bool includeUserProperties = false)
    {
        // The key is escaped so that it stays one path segment even if it holds '/', '?' or
        // spaces; for example, key "a/b" gives ".../a%2Fb".
        var self = uris.Timelines() + "/" + Uri.EscapeDataString(timeline.TimelineKey);
        // IsOwner also requires userAccessor.HasValue, so it is false for an anonymous caller.
        return new V3TimelineResource
        {
            Links = new Dictionary<string, string> { ["self"] = self, ["changes"] = self + "/changes", ["properties"] = self + "/properties" },
            TimelineKey = timeline.TimelineKey,
            Name = timeline.Name,
            Schema = V3SchemaResource.Create(timeline.Schema),
            Properties = timeline.Properties.Select(propertyResource).ToArray(),
            OwnerId = timeline.OwnerId,
            IsOwner = userAccessor.HasValue && userAccessor.User.UserId == timeline.OwnerId,
            OwnerUsername = includeUserProperties ? owner.Username : null,
            OwnerDisplayName = includeUserProperties ? owner.DisplayName : null,
            EnvironmentId = timeline.EnvironmentId,
            DeviceName = timelineEnvironment?.DeviceDisplayName ?? timelineEnvironment?.Environment["deviceName"],
            UpdateState = updateState,
            Timestamp = timeline.Timestamp.Format(),
            LastChangeId = timeline.GetLastChangeId()?.Format(),
            ConnectionState = timeline.ConnectionState.ToString(),
            Changes = changes?.Select(V3ChangeResource.Create).ToArray(),
            IsServerTagTimeline = isServerTagTimeline,
            HasWriteAccess = hasWriteAccess
        };
    }
}
