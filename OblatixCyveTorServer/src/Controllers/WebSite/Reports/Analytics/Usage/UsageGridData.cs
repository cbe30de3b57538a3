/*
 * Builds one usage row per group. Each group's per-date summaries are flattened and those with
 * zero active time are dropped. The rest are totalled into active time, away time and
 * interruptions, then passed to UsageGridDataItem together with the count of remaining summaries.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage
{
	public class UsageGridData
	{
        public UsageGridDataItem[] Items { get; set; }

        public static UsageGridData CreateFromResult(Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries)
        {
            UsageGridDataItem[] items = groupedDayWorkSummaries
                .Select(x =>
                {
                    // Each summary with positive active time counts once, so the count passed on
                    // counts summaries, not distinct dates; two summaries on one date give 2.
                    GroupDayWorkSummary[] workDayWorkSummarys = x.Value
                        .SelectMany(s => s.Value)
                        .Where(v => v.ActiveTime>TimeSpanSeconds.Zero)
                        .ToArray();

                    // All three totals are null when no summary remains, which also makes the
                    // item's averages and percentage null.
                    return new UsageGridDataItem(
                        x.Key.GroupId,
                        x.Key.Name,
                        (int?)(workDayWorkSummarys.Any() ? workDayWorkSummarys.Sum(v => v.ActiveTime) : null),
                        (int?)(workDayWorkSummarys.Any() ? workDayWorkSummarys.Sum(v => v.AwayTime) : null),
                        workDayWorkSummarys.Any() ? workDayWorkSummarys.Sum(v => v.ActiveTimes.GetNumberOfInterruptions()) : null,
                        workDayWorkSummarys.Length);
                })
                .ToArray();

            return new UsageGridData { Items = items };
        }
	}
}
