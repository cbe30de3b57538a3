/*
 * Builds the productivity report's response models, mainly the per-hour chart. Create sums raw
 * time entries by productivity type and then by hour. It turns the productive and unproductive
 * sums into decimal hour series, in the hour order given by the day-start shift, with labels
 * offset by that shift.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests
{
    #region DataResponse models

    /// <summary>
    /// Top productive and unproductive applications
    /// </summary>
    public record ProductivityByTopApplicationsModel(
        string Name, ProductivityTypeModel ProductivityType, TimeSpanSeconds TotalTime,
        int GroupType, string GroupKey, string IconHash, string Color) : ITopApplicationsModel;

    /// <summary>
    /// Total times per hour grouped by productivity types.
    /// </summary>
    public record ProductivityByHourModel(
        int[] DisplayHours, ProductivityByHourChartModel[] ChartData)
    {
        /// <summary>
        /// Create ProductivityByHourModel
        /// </summary>
        public static ProductivityByHourModel Create(
            IEnumerable<ProductivityTypeName> productivityTypeNames,
            UserHourGroupTime<ProductivityType>[] times, DayStartShift dayStartShift)
        {
            // Nested lookup of group id, then hour, to summed time; entries sharing both keys add
            // up, so two 1800-second productive entries at one hour give 3600 seconds.
            var totalTimesByProductivityAndHour = times
                .GroupBy(t => t.GroupId)
                .ToDictionary(g => g.Key, g => g
                    .GroupBy(t => t.Hour)
                    .ToDictionary(gh => gh.Key, gh => gh.Sum(t => t.TotalTime)));

            // Labels are the shift hours plus 0 to 23 with no wrap, so a shift of 6 gives 6
            // through 29.
            var displayHours = Enumerable.Range(0, 24).Select(d => dayStartShift.Hours + d).ToArray();
            // Only productive and unproductive series are kept; other types are dropped, and
            // series keep the order of the supplied names.
            var chartData = productivityTypeNames
                .Where(p => p.ProductivityType is ProductivityType.Productive or ProductivityType.Unproductive)
                .Select(p =>
                {
                    // Unproductive hours are negated so the two series plot on opposite sides of
                    // zero (5400 seconds gives -1.5). An hour with no entry gives 0. A type with
                    // no entries at all gives an empty array, not 24 zeros.
                    return new ProductivityByHourChartModel(p.Name,
                        totalTimesByProductivityAndHour.TryGetValue(p.ProductivityType, out var hours) == true
                            ? dayStartShift.GetHours().Select(h => h.Hour)
                                .Select(h => hours.TryGetValue(new(h), out var v)
                                    ? (p.ProductivityType == ProductivityType.Productive ? v.TotalHours : -v.TotalHours)
                                    : 0)
                                .Select(h => (decimal)h).ToArray()
                            : Array.Empty<decimal>());
                })
                .ToArray();
            return new ProductivityByHourModel(displayHours, chartData);
        }
    }

    /// <summary>
    /// Total times per hour grouped by productivity types.
    /// </summary>
    public record ProductivityByHourChartModel(string Name, decimal[] TotalHours);

    #endregion
}
