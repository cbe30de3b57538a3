/*
 * Turns a tag report result into rows for display, one row per next-level tag below the start
 * tags. CreateFromResult converts each result row's seconds to hours per column and resolves the
 * row key through GetNode. It then merges rows that share a name, ignoring case, and sums their
 * hours column by column with SumByIndex. Hours carrying labels are also split out per translated
 * label, and rows are sorted by total hours, largest first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Tags
{
    /// <summary>
    /// Hours one label adds to its parent row, both absolute and as a percentage of that row.
    /// </summary>
    public class TagReportViewModelRowLabelHours
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public double[] HoursPercent { get; set; }
        public double[] Hours { get; set; }
        public double TotalHoursPercent { get; set; }
        public double TotalHours { get; set; }
    }
    /// <summary>
    /// One displayed row. IsLast and LastKey mark the row that stands for the start tags themselves
    /// rather than a deeper tag.
    /// </summary>
    public class TagReportViewModelRow
    {
        public string Name { get; set; }
        public string Color { get; set; }
        public double TotalHours { get; set; }
        public double[] Hours { get; set; }
        public string LastKey { get; set; }
        public bool IsLast { get; set; }
        public TagReportViewModelRowLabelHours[] LabelsHours { get; set; }
    }
    public class TagReportViewModel
    {
        public object[] Columns { get; set; }
        public TagReportViewModelRow[] Rows { get; set; }

        public static TagReportViewModel CreateFromResult(TagReportResult result, string startTags)
        {
            var rows = result.Rows
                .Select((r, i) => new
                {
                    NameAndColorAndLabels = GetNode(r.Key, startTags),
                    Hours = result.TotalSeconds[i].Select(s => TimeSpan.FromSeconds(s).TotalHours).ToArray()
                })
                .GroupBy(x => x.NameAndColorAndLabels.Item1, StringComparer.OrdinalIgnoreCase)
                .Select(x => new
                {
                    Name = x.First().NameAndColorAndLabels.Item1,
                    Color = x.First().NameAndColorAndLabels.Item2,
                    LabelsHours = x
                        .Where(n => n.NameAndColorAndLabels.Item3.Length > 0)
                        .GroupBy(n => LabelTranslator(n.NameAndColorAndLabels.Item3)[0])
                        .Select(g =>
                            new
                            {
                                Name = LabelTranslator(g.First().NameAndColorAndLabels.Item3),
                                Hours = SumByIndex(g.Select(a => a.Hours)),
                                TotalHours = g.Sum(n => n.Hours.Sum())
                            }),
                    Hours = SumByIndex(x.Select(a => a.Hours)),
                    TotalHours = x.Sum(a => a.Hours.Sum()),
                    LastKey = x.First().NameAndColorAndLabels.Item5,
                    IsLast = x.First().NameAndColorAndLabels.Item4
                });
            // Group names, colors and keys come from each group's first member, so grouping must
            // happen before this sort.
            rows = rows.OrderByDescending(x => x.TotalHours);
            var details = new TagReportViewModel
            {
                Columns = result.Columns,
                Rows = rows.Select(r => new TagReportViewModelRow
                {
                    Name = r.Name,
                    Color = "#" + r.Color.ToRgbString(),
                    TotalHours = r.TotalHours,
                    Hours = r.Hours,
                    LastKey = r.LastKey,
                    IsLast = r.IsLast,
                    LabelsHours = r.LabelsHours.Select(l => new TagReportViewModelRowLabelHours
                    {
                            Name = l.Name[0],
                            Key = l.Name[1],
                            Hours = l.Hours,
                            HoursPercent = l.Hours.Select((h, i) => r.Hours[i] == 0.0 ? 0.0 : (h / r.Hours[i] * 100.0)).ToArray(),
                            TotalHoursPercent = (l.TotalHours / r.TotalHours * 100.0),
                            TotalHours = l.TotalHours,
                    }).ToArray()
                }).ToArray()
            };
            return details;
        }

        /// <summary>
        /// Returns a pair: a readable name at index 0 and a key at index 1. Labels without a
        /// mapping use their string representation for both.
        /// </summary>
        private static string[] LabelTranslator(string[] label)
        {
            var translation = new Dictionary<string[], string[]>()
                                {
                                    { new string[]{ TagLabels.Billable }, new string[] { "Billable", TagLabels.Billable } },
                                };

            var labelStringRepresentation = label.GetLabelStringRepresentation();
            // Matching compares string representations, ignoring case, not the array references
            // used as dictionary keys. When nothing matches, the default pair's Value is null,
            // which triggers the fallback.
            string[] readableLabel = translation.SingleOrDefault(lt => lt.Key.GetLabelStringRepresentation().Equals(labelStringRepresentation,
                    StringComparison.OrdinalIgnoreCase)).Value;
            return readableLabel ?? new string[] { labelStringRepresentation, labelStringRepresentation };
        }

        /// <summary>
        /// Returns the row name, color, labels, the last flag and LastKey, in that order.
        /// </summary>
        private static Tuple<string, Color, string[], bool, string> GetNode(string tags, string startTags)
        {
            var allTags = tags.GetAllSingleTagsInSingleCasingFromTagCombination();
            var labels = allTags.GetLabels();
            if (labels.Any())
                allTags = allTags.GetDisplayKeyWithoutLabels();
            var allStartTags = startTags.GetAllSingleTagsInSingleCasingFromTagCombination();

            // Picks the tag one level below the start tags. For example, with one start tag and a
            // row of two tags, the second tag is chosen. A row no deeper than the start tags falls
            // back to the last start tag.
            var lastTag = allTags.Length <= allStartTags.Length
                ? allStartTags[allStartTags.Length - 1]
                : allTags[allStartTags.Length];
            var color = RandomColorGenerator.GetRandomColor(lastTag);
            // A row no deeper than the start tags is named "[" + startTags + "]" and keeps
            // startTags as its LastKey. Other rows get a null LastKey.
            var isLast = allTags.Length <= allStartTags.Length;
            return Tuple.Create(
                isLast ? "[" + startTags + "]" : allTags[allStartTags.Length],
                color,
                labels,
                isLast,
                isLast ? startTags : null);
        }

        /// <summary>
        /// Adds arrays element by element, and the result is as long as the longest input. For
        /// example, [1,2] and [3] give [4,2], and no input gives an empty array.
        /// </summary>
        private static double[] SumByIndex(IEnumerable<double[]> values)
        {
            List<double> sums = new List<double>();
            foreach (var arr in values)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    // The first array to reach index i seeds that slot, and later arrays add to
                    // it.
                    if (sums.Count < i + 1)
                        sums.Add(arr[i]);
                    else
                        sums[i] += arr[i];
                }
            }
            return sums.ToArray();
        }
    }
}
