using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// Protocol version 2: a timeline to publish (key, name, type, update state, device), and as the
/// server answers, with its legacy id.
/// </summary>
public class TimelineResource
{
    public IReadOnlyDictionary<string, string>? Links { get; set; }

    public string? TimelineId { get; set; }

    public string TimelineKey { get; set; }

    public string Name { get; set; }

    public TimelineTypeResource? TimelineType { get; set; }

    public string? SchemaName { get; set; }

    public UpdateStateResource? UpdateState { get; set; }

    public dynamic? ClientEnvironment { get; set; }

    public int OwnerId { get; set; }

    public bool IsOwner { get; set; }

    public string? OwnerUsername { get; set; }

    public string? EnvironmentId { get; set; }

    public string? DeviceName { get; set; }

    public bool IsUpdating { get; set; }

    /// <summary>
    /// Without a legacy id the resource has no links and no TimelineId. IsOwner compares the
    /// timeline's owner with requestingUserId. The environment may be null.
    /// </summary>
    public static TimelineResource Create(IUris uris, int requestingUserId, ServerUser owner, Timeline timeline, TimelineEnvironment? timelineEnvironment,
        bool isUpdating, string? legacyTimelineId = null)
    {
        // Example: legacy id 42 gives self {timelines uri}/42 and activityUpdates {timelines
        // uri}/42/activityUpdates.
        var self = legacyTimelineId == null ? null : uris.Timelines() + "/" + legacyTimelineId;
        return new TimelineResource
        {
            Links = self == null ? null : new Dictionary<string, string> { ["self"] = self, ["activityUpdates"] = self + "/activityUpdates" },
            TimelineId = legacyTimelineId,
            TimelineKey = timeline.TimelineKey,
            Name = timeline.Name,
            SchemaName = timeline.Schema.Type.Name,
            UpdateState = UpdateStateResource.Create(timeline, isUpdating, legacyTimelineId),
            OwnerId = timeline.OwnerId,
            IsOwner = timeline.OwnerId == requestingUserId,
            OwnerUsername = owner?.Username,
            EnvironmentId = timeline.EnvironmentId,
            DeviceName = timeline.GetDeviceDisplayName(timelineEnvironment),
            IsUpdating = isUpdating
        };
    }
}

public class TimelineTypeResource
{
    public string TypeName { get; set; }

    public string GenericTypeName { get; set; }
}
