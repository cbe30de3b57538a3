using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The first and last activity time of a timeline.
/// </summary>
public record TimelineActivitySummary(string TimelinePublishKey, DateTimeSeconds FirstActivityStartTime, DateTimeSeconds LastActivityEndTime);
