using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries;

/// <summary>
/// The timelines a report reads.
/// </summary>
public record CommonReportQuery(Timeline[] Timelines)
{
    public string[] GetTimelinePublishKeys() => Timelines.Select(t => t.PublishKey).ToArray();
}
