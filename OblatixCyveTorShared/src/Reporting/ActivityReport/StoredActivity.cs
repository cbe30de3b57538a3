using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// An activity of a timeline with its values, times in UTC.
/// </summary>
public record StoredActivity(string EntityId, DateTime StartTime, DateTime EndTime, JObject Values);
