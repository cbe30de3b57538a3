/*
 * Turns one tag combination's tag report into a chart series with a name, a color derived from
 * that name, and the hours for each report column.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public
{
    public class SharedReportTagCombinationViewModel
    {
        public string Name { get; set; }
        public double[] Hours { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// Sums Hours again on every read.
        /// </summary>
        public double TotalHours => Hours.Sum();

        public static SharedReportTagCombinationViewModel Create(Tuple<string, TagReportResult> tagReportResultByTagCombination)
        {
            var tagCombination = tagReportResultByTagCombination.Item1;
            var tagReportResult = tagReportResultByTagCombination.Item2;

            return new SharedReportTagCombinationViewModel()
            {
                Name = tagCombination,
                Color = $"#{ColorHelper.ToRgbString(RandomColorGenerator.GetRandomColor(tagCombination))}",
                Hours = tagReportResult.Columns.Select((c, i) => TimeSpan.FromSeconds(tagReportResult.TotalSeconds.Sum(r => r[i])).TotalHours).ToArray()
            };
        }
    }
}
