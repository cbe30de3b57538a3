/*
 * Builds the per-date rows of a usage detail report. It walks a date range and can keep only
 * chosen weekdays. For each date it totals active time, away time and interruptions across all
 * groups' summaries for that date. The group dictionary is first collapsed into one merged array
 * per date, and that array is then looked up once for each date in the range. Day type comes from
 * the work-free and additional work-day maps, and leave type is filled in only on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage
{
    /// <summary>
    /// Holds the rows produced by CreateFromResult, one item per date that passes the weekday
    /// filter.
    /// </summary>
    public class UsageDetailsGridData
    {
        public UsageDetailsGridDataItem[] Items { get; set; }

        /// <summary>
        /// Rows are not limited to dates with data: a date in range with no summaries still yields
        /// a row with a day type, but with null totals and a null percentage.
        /// </summary>
        public static UsageDetailsGridData CreateFromResult(DateOnly fromDate, DateOnly toDate, DayOfWeek[] daysOfWeek,
                                                            IReadOnlyDictionary<DateOnly, WorkDayWithName>
                                                                workFreeDays,
                                                            IReadOnlyDictionary<DateOnly, WorkDayWithName>
                                                                additionalWorkDays,
                                                            Dictionary<DayWorkSummaryGroup,
                                                                Dictionary<DateOnly, GroupDayWorkSummary[]>>
                                                                groupedDayWorkSummaries,
                                                            bool includeLeaveType)
        {
            // The range is lazy, so the filter and the projection below run only when ToArray is
            // called.
            IEnumerable<DateOnly> dateRange = fromDate.Through(toDate);

            // A null daysOfWeek keeps every date, while an empty array keeps none.
            if(daysOfWeek!=null)
            {
                dateRange = dateRange.Where(d => daysOfWeek.Contains(d.DayOfWeek));
            }

            // Day entries from all groups are flattened together, and entries for the same date
            // are merged into one.
            KeyValuePair<DateOnly, GroupDayWorkSummary[]>[] allDaysSummary =
                groupedDayWorkSummaries
                    .SelectMany(g => g.Value)
                    .GroupBy(kv => kv.Key)
                    .Select(kg => new KeyValuePair<DateOnly, GroupDayWorkSummary[]>(
                        kg.Key, kg.SelectMany(kv => kv.Value ?? Array.Empty<GroupDayWorkSummary>()).ToArray()))
                    .ToArray()!;

            // SingleOrDefault never finds two matches, because GroupBy left one merged entry per
            // date. It scans the merged array for each date, so the cost grows with range length
            // times the number of dates that have data.
            UsageDetailsGridDataItem[] items = dateRange.Select(d =>
                                                {
                                                    // Each date has at most one merged entry; with no
                                                    // entry it yields a default pair whose Value is null.
                                                    KeyValuePair<DateOnly, GroupDayWorkSummary[]> daySummary =
                                                        allDaysSummary.SingleOrDefault(ad => ad.Key.Equals(d));

                                                    // Summaries with zero active time are dropped, so
                                                    // they do not make the day count as worked. A
                                                    // missing date or a null array becomes an empty
                                                    // array here.
                                                    GroupDayWorkSummary[] daySummaries =
                                                        (daySummary.Value ?? Array.Empty<GroupDayWorkSummary>())
                                                        .Where(gd =>gd.ActiveTime > TimeSpanSeconds.Zero)
                                                        .ToArray();

                                                    // When no summary has positive active time, the
                                                    // totals and the percentage stay null instead of 0,
                                                    // which tells "no activity" apart from a measured
                                                    // zero.
                                                    bool anyWorkDay = daySummaries.Length > 0;
                                                    // Each ActiveTime is converted to long, summed, and
                                                    // the total is cast to int?; for example, 3600 and
                                                    // 1800 give 5400.
                                                    int? active = anyWorkDay
                                                        ? (int?)daySummaries.Sum(ad => (long)ad.ActiveTime)
                                                        : null;
                                                    int? away = anyWorkDay
                                                        ? (int?)daySummaries.Sum(ad => (long)ad.AwayTime)
                                                        : null;
                                                    // Each summary's interruptions come from
                                                    // GetNumberOfInterruptions on its ActiveTimes, and
                                                    // these counts are summed across the day's
                                                    // summaries.
                                                    int? interruptions = anyWorkDay
                                                        ? (int?)daySummaries.Sum(ad => (long)ad.ActiveTimes.GetNumberOfInterruptions())
                                                        : null;
                                                    // PercentActive is active over active plus away,
                                                    // times 100; active 3600 and away 1200 give 3600 /
                                                    // 4800 * 100 = 75. The denominator is positive
                                                    // because anyWorkDay means at least one summary had
                                                    // positive active time. LeaveType reads the first
                                                    // entry of the unfiltered merged array, so it can
                                                    // come from a summary with zero active time. It is
                                                    // null when includeLeaveType is false or the date
                                                    // has no entry.
                                                    return new UsageDetailsGridDataItem
                                                    {
                                                        Date = d.ToDateTime(),
                                                        Active = active,
                                                        Away = away,
                                                        PercentActive = anyWorkDay
                                                            ? (double?)active.MustNotBeNull("active") /
                                                            (active.MustNotBeNull("active") + away.MustNotBeNull("away")) * 100
                                                            : null,
                                                        Interruptions = interruptions,
                                                        DayType = DayWorkTypeInfoModel.Create(d, workFreeDays, additionalWorkDays, d.IsWeekend()),
                                                        LeaveType = includeLeaveType ?
                                                                        daySummary.Value?.FirstOrDefault()?.LeaveType
                                                                        : null,
                                                    };
                                                })
                                                .ToArray();

            return new UsageDetailsGridData { Items = items };
        }
    }
}
