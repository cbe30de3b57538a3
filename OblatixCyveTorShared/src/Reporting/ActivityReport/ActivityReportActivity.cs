using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// An activity of a timeline as the reports show it: times in the server's time zone, its group
/// list (for tags, the tag combination) and the group it is named after.
/// </summary>
public class ActivityReportActivity
{
    public int ActivityId { get; set; }

    public string EntityId { get; set; } = "";

    public Timeline Timeline { get; set; } = null!;

    public DateTimeOffset StartTime { get; set; }

    public DateTimeOffset EndTime { get; set; }

    public int? GroupId { get; set; }

    public int? GroupListId { get; set; }

    public string? Name { get; set; }

    public JObject Values { get; set; } = new();
}
