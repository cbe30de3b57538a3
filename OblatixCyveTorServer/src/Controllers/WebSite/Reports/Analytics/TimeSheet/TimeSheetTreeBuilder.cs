/*
 * Groups activities into rows keyed by their group-column values, adding each activity's seconds
 * for each day into the totals column of that day's period. The rows live in a shared dictionary
 * that AddActivity fills. UpdateRoundedTotals then derives rounded values from the actual seconds.
 * GetTreeList sorts and returns the rows, so it should follow rounding.
 */
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

/// <summary>
/// Builds a timesheet from activities: a row for each set of values of the group columns, the
/// time of each activity split by (shifted) day into the totals columns, then rounded.
/// </summary>
public class TimeSheetTreeBuilder(
    ColumnOption[] columns,
    bool includeFirstLastOccurrence,
    bool includeNotes,
    TotalsColumnGenerator totalsColumnGenerator,
    DayStartShift dayStartShift,
    Func<TimeSheetActivity, DateTime, int> getElapsedSecondsForDate)
{
    /// <summary>
    /// Rows are keyed case-insensitively, so values differing only in letter case merge into the
    /// first row seen, which keeps that first activity's Values.
    /// </summary>
    private readonly Dictionary<string, (object?[] Values, TagNode Node)> _rows = new(StringComparer.OrdinalIgnoreCase);

    public void AddActivity(TimeSheetActivity activity)
    {
        // Walks each date from the shifted start date through the shifted end date, so an activity
        // crossing a day boundary is split across dates.
        foreach (var date in activity.StartTime.AsStartDateOnly(dayStartShift).Through(activity.EndTime.AsEndDateOnly(dayStartShift)))
        {
            var index = totalsColumnGenerator.GetColumnIndex(date);
            // A date outside the report range gives index -1 and is skipped without asking for its
            // seconds. A date with no elapsed seconds creates no row either.
            var seconds = index < 0 ? 0 : getElapsedSecondsForDate(activity, date.ToDateTime(TimeOnly.MinValue));
            if (seconds <= 0)
            {
                continue;
            }

            // Values are taken per date because the Days, Months and Years columns depend on it,
            // so one activity spanning two days can land in two rows.
            var values = columns.Select(c => GetValue(c.ColumnType, activity, date)).ToArray();
            // string.Join writes null as an empty string, so a null value and "" share a key.
            var key = string.Join('\u001f', values);
            if (!_rows.TryGetValue(key, out var row))
            {
                _rows[key] = row = (values, new TagNode(ByName(values), totalsColumnGenerator.Columns.Count));
            }

            row.Node.ActualPartialTotals[index] += seconds;
            if (includeFirstLastOccurrence)
            {
                // A null first occurrence compares false, so the first activity's start is taken.
                // The same holds for the last occurrence below. Both use the whole activity's
                // times, not the day's share.
                row.Node.FirstOccurrence = Min(row.Node.FirstOccurrence, activity.StartTime.DateTime);
                row.Node.LastOccurrence = row.Node.LastOccurrence > activity.EndTime.DateTime ? row.Node.LastOccurrence : activity.EndTime.DateTime;
            }

            // Comments keep each trimmed note once per row.
            if (includeNotes && activity.Notes.Trim().Length > 0 && !row.Node.Comments.Contains(activity.Notes.Trim()))
            {
                row.Node.Comments.Add(activity.Notes.Trim());
            }

            // DatedComments keeps every note, duplicates included, once for each day the activity
            // covers.
            if (includeNotes && activity.Notes.Trim().Length > 0)
            {
                row.Node.DatedComments.Add((date.StartDateTime(dayStartShift), activity.Notes.Trim()));
            }
        }
    }

    /// <summary>
    /// Rounds each row's time in each totals column to steps of the accuracy (none while rounding
    /// is off or the accuracy is 0). KeepSameTotal rounds down, then gives a step each to the
    /// largest remainders until the sum is the whole time rounded to the nearest step.
    /// </summary>
    public void UpdateRoundedTotals(TimeSheetRounding rounding)
    {
        // Cells include every column of every row, zero seconds too.
        var cells = _rows.Values.SelectMany(r => r.Node.ActualPartialTotals.Select((seconds, i) => (r.Node, i, seconds))).ToArray();
        long step = rounding.Accuracy;
        foreach (var (node, i, seconds) in cells)
        {
            // With step 900 and 1000 seconds, Top gives 1800, while Bottom and nearest both give
            // 900 ((1000+450)/900*900).
            node.RoundedPartialTotals[i] = !rounding.Enabled || step <= 0 ? seconds : rounding.Type switch
            {
                RoundingOption.Top => (seconds + step - 1) / step * step,
                RoundingOption.Bottom or RoundingOption.KeepSameTotal => seconds / step * step,
                _ => (seconds + step / 2) / step * step
            };
        }

        if (rounding is { Enabled: true, Type: RoundingOption.KeepSameTotal } && step > 0)
        {
            // With three cells of 600 seconds and step 900, the whole is (1800+450)/900 = 2 steps.
            // Rounded down they hold 0, so 2 steps are missing.
            var missingSteps = (cells.Sum(c => c.seconds) + step / 2) / step - cells.Sum(c => c.Node.RoundedPartialTotals[c.i]) / step;
            // The stable descending sort gives tied remainders to cells in their original order.
            foreach (var (node, i, _) in cells.OrderByDescending(c => c.seconds % step).Take((int)missingSteps))
            {
                node.RoundedPartialTotals[i] += step;
            }
        }

        // This runs after the KeepSameTotal balancing, so lifting a cell to one step can push the
        // sum above the balanced total.
        foreach (var (node, i, seconds) in cells.Where(c => rounding is { Enabled: true, NeverRoundToZero: true } && step > 0 && c.seconds > 0 && c.Node.RoundedPartialTotals[c.i] == 0))
        {
            node.RoundedPartialTotals[i] = step;
        }
    }

    /// <summary>
    /// The rows ordered by their values, column by column, billable written as yes or no; with
    /// excludeRowsRoundedToZero but those whose rounded time is nothing; with includeTotalsNode a
    /// last row of the sums, named "Total" in the first column (when there are rows).
    /// </summary>
    public List<TagNode> GetTreeList(bool includeTotalsNode, bool excludeRowsRoundedToZero, ITranslation translation)
    {
        // Rows are compared value by value, and the first unequal value decides.
        var rows = _rows.Values.Where(r => !excludeRowsRoundedToZero || r.Node.Total > 0)
            .OrderBy(r => r.Values, Comparer<object?[]>.Create((a, b) => a.Zip(b, Comparer<object?>.Default.Compare).FirstOrDefault(c => c != 0)))
            .Select(r => r.Node).ToList();
        // Booleans become translated text only after sorting, so false still sorts before true.
        rows.ForEach(n => n.Values.Where(v => v.Value is bool).ToList().ForEach(v => n.Values[v.Key] = translation.Translate((bool)v.Value! ? "yes" : "no")));
        if (includeTotalsNode && rows.Count > 0)
        {
            // Only the first column is named. Min and Max skip rows with no occurrence.
            var totals = new TagNode(columns.Take(1).ToDictionary(c => c.Name, _ => (object?)translation.Translate("total")), totalsColumnGenerator.Columns.Count, true)
            {
                FirstOccurrence = rows.Min(r => r.FirstOccurrence),
                LastOccurrence = rows.Max(r => r.LastOccurrence)
            };
            for (var i = 0; i < totals.ActualPartialTotals.Length; i++)
            {
                totals.ActualPartialTotals[i] = rows.Sum(r => r.ActualPartialTotals[i]);
                totals.RoundedPartialTotals[i] = rows.Sum(r => r.RoundedPartialTotals[i]);
            }

            rows.Add(totals);
        }

        return rows;
    }

    public IEnumerable<GeneratedColumn> GetColumnNames() => columns.Select(c => new GeneratedColumn(c.ColumnType, c.Name));

    /// <summary>
    /// When column names repeat, the first value is kept.
    /// </summary>
    private Dictionary<string, object?> ByName(object?[] values)
    {
        var byName = new Dictionary<string, object?>();
        columns.Select((c, i) => (c.Name, values[i])).ToList().ForEach(c => byName.TryAdd(c.Name, c.Item2));
        return byName;
    }

    /// <summary>
    /// Tag levels index into the activity's tags, and a missing level gives "". An unknown column
    /// type throws.
    /// </summary>
    private static object? GetValue(ColumnType columnType, TimeSheetActivity activity, DateOnly date) => columnType switch
    {
        ColumnType.AllTags => activity.Tags.GetDisplayKey(),
        >= ColumnType.FirstLevelTags and <= ColumnType.SixthLevelTags => activity.Tags.ElementAtOrDefault(columnType - ColumnType.FirstLevelTags) ?? "",
        ColumnType.Days => date,
        ColumnType.Months => date.MonthStart(),
        ColumnType.Years => date.Year,
        ColumnType.Timeline => activity.Timeline.Name,
        ColumnType.Notes => activity.Notes,
        ColumnType.User => activity.UserName,
        ColumnType.Source => activity.SourceName,
        ColumnType.Billable => activity.IsBillable,
        _ => throw new ArgumentOutOfRangeException(nameof(columnType), columnType, null)
    };

    private static DateTime Min(DateTime? a, DateTime b) => a < b ? a.Value : b;
}
