using Oblatix.CyveTor.Shared.Identity;

namespace Oblatix.CyveTor.Shared.TimeLine;

/// <summary>
/// A device (environment) and the timelines homed on it, as reports list them.
/// </summary>
public record CommonReportDevice(string DeviceName, CommonReportTimeline[] Timelines);

/// <summary>
/// A timeline of a device: its schema, its owner, and whether the owner keeps it private
/// (timeline property "private" = "true").
/// </summary>
public record CommonReportTimeline(string EnvironmentId, string SchemaName, UserIdentity Owner, bool IsPrivate);
