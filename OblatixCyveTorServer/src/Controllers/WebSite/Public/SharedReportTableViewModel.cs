/*
 * Models a shared report table as date groups. Each group holds per-tag-combination rows with
 * notes and hours, a total and a completeness flag. The table's own IsComplete is worked out from
 * its last group on each read.
 */
using System;
using System.Linq;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public
{
    public class SharedReportTableViewModel
    {
        public SharedReportTableGroupViewModel[] Groups { get; set; }
        public bool IsComplete => GetIsComplete();

        /// <summary>
        /// Null or empty Groups count as complete. Otherwise only the last group decides, e.g.
        /// flags [false, true] give true.
        /// </summary>
        private bool GetIsComplete()
        {
            var groups = Groups;

            if (groups == null || groups.Length == 0)
            {
                return true;
            }
            // Groups is non-empty here, so Last has an element.
            return groups.Last().IsComplete;
        }
    }

    /// <summary>
    /// One date's rows. TotalHours and IsComplete are passed in by the caller and are not derived
    /// from Tags.
    /// </summary>
    public class SharedReportTableGroupViewModel
    {
        public SharedReportTableGroupViewModel(DateTime date, SharedReportTableGroupItemViewModel[] tags, double totalHours, bool isComplete)
        {
            Date = date;
            Tags = tags;
            TotalHours = totalHours;
            IsComplete = isComplete;
        }

        public DateTime Date { get; set; }
        public double TotalHours { get; set; }
        public SharedReportTableGroupItemViewModel[] Tags { get; set; }
        public bool IsComplete { get; set; }
    }

    public class SharedReportTableGroupItemViewModel
    {
        public SharedReportTableGroupItemViewModel(string tagCombination, string notes, double totalHours)
        {
            TagCombination = tagCombination;
            Notes = notes;
            TotalHours = totalHours;
        }

        public string TagCombination { get; set; }
        public string Notes { get; set; }
        public double TotalHours { get; set; }
    }
}
