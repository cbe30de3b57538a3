/*
 * Sums tag time per tag combination and period. It builds the period columns, then reads the
 * timelines' activities from..to through the activity reader and skips those that the start-tag
 * and label filters reject. The rest are split into hour pieces, and each piece's seconds are
 * added to its row and column.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;

/// <summary>
/// Tag time by tag combination and period.
/// </summary>
public class TagReports(IActivityReader activityReader, GlobalAppSettings appSettings)
{
    public async Task<TagReportResult> GetAsync(GetTagsQuery query, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var dayStartShift = snapshot.GetDayStartShift();
        // Total makes a single From..To column. Day to Year map to GroupByTime by name.
        var periods = (query.TotalBy == TagReportTotalBy.Total
            ? [(query.From, query.To)]
            : Enum.Parse<GroupByTime>(query.TotalBy.ToString()).GetPeriods(query.From, query.To, snapshot.GetGeneralFirstDayOfWeek(), query.DaysOfWeek?.ToHashSet())).ToArray();
        var startTags = query.StartTags.GetAllSingleTagsInSingleCasingFromTagCombination();
        var (from, to) = (query.From.StartDateTime(dayStartShift), query.To.EndDateTime(dayStartShift));
        var rows = new Dictionary<string, long[]>(StringComparer.OrdinalIgnoreCase);
        await foreach (var activity in activityReader.GetAsync(new GetActivitiesQuery.General(query.ReportQuery.Timelines.Select(t => t.TimelineKey).ToArray(), from, to), cancellationToken)
                           .ConfigureAwait(false))
        {
            var tags = (activity.Values.Value<string>("tagCombination") ?? "").GetAllSingleTagsInSingleCasingFromTagCombination();
            var tagsWithoutLabels = tags.GetDisplayKeyWithoutLabels();
            // Skips combinations without any non-label tag, and those whose non-label tags do not
            // begin with StartTags in order, ignoring case. For example, StartTags a,b keeps a,b,c
            // but not b,a.
            if (tagsWithoutLabels.Length == 0 || !query.LabelFilter.Matches(tags) || tagsWithoutLabels.Length < startTags.Length
                || !startTags.SequenceEqual(tagsWithoutLabels.Take(startTags.Length), StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }

            var key = tags.GetDisplayKey();
            // The activity is clipped to from..to before it is split, so time outside the range is
            // never counted.
            foreach (var (date, _, length) in (activity.StartTime.DateTime < from ? from : activity.StartTime.DateTime)
                         .GetHourPieces(activity.EndTime.DateTime > to ? to : activity.EndTime.DateTime, dayStartShift, query.DaysOfWeek, query.HoursOfDay))
            {
                // A piece whose date lies in no column is dropped.
                var column = Array.FindIndex(periods, p => p.From <= date && date <= p.To);
                if (column < 0)
                {
                    continue;
                }

                // A row is created on its first counted piece, so combinations with no time get no
                // row.
                if (!rows.TryGetValue(key, out var seconds))
                {
                    rows[key] = seconds = new long[periods.Length];
                }

                seconds[column] += (long)length.TotalSeconds;
            }
        }

        // Keys and Values of the unchanged dictionary enumerate in the same order, so row i
        // matches TotalSeconds[i].
        return new TagReportResult(periods.Select(p => (object)p.From).ToArray(), rows.Keys.Select(k => new TagReportRow(k)).ToArray(), rows.Values.ToArray());
    }
}
