using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// When an activity of a timeline ran.
/// </summary>
public record ActivityTime(string EntityId, DateTimeSeconds StartTime, DateTimeSeconds EndTime);
