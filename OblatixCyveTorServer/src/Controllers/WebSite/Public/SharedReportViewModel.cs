/*
 * Collects one series per tag combination under a report name. Columns is taken from the first tag
 * report only, so every series is read against those columns. With no reports, Columns is null.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public
{
    public class SharedReportViewModel
    {
        public string Name { get; set; }
        public object[] Columns { get; set; }
        /// <summary>
        /// Adds up each combination's own total on every read.
        /// </summary>
        public double TotalHours => TagCombinations.Sum(tc => tc.TotalHours);
        public SharedReportTagCombinationViewModel[] TagCombinations { get; set; }

        public static SharedReportViewModel Create(string name, Tuple<string, TagReportResult>[] tagReportResultByTagCombination)
        {
            return new SharedReportViewModel()
            {
                Name = name,
                Columns = tagReportResultByTagCombination.FirstOrDefault()?.Item2.Columns,
                TagCombinations = tagReportResultByTagCombination
                .Select(SharedReportTagCombinationViewModel.Create)
                .ToArray()
            };
        }
    }
}
