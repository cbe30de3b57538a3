/*
 * Sums the productive and the unproductive time over all the report's times and derives the
 * productive share as a rounded whole percentage.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// The report's productive and unproductive time, and the productive part of both in percent
/// (0 without either).
/// </summary>
public record ProductivityHeaderModel(TimeSpanSeconds ProductiveTime, TimeSpanSeconds UnproductiveTime, int ProductivePercent)
{
    public static ProductivityHeaderModel Create(UserHourGroupTime<ProductivityType>[] times)
    {
        var productive = times.Where(t => t.GroupId == ProductivityType.Productive).Sum(t => t.TotalTime);
        var unproductive = times.Where(t => t.GroupId == ProductivityType.Unproductive).Sum(t => t.TotalTime);
        // The zero check avoids dividing by zero. Math.Round rounds halves to even, so 2 of 8
        // seconds gives 25, and 1 of 8 gives 12 (from 12.5).
        return new ProductivityHeaderModel(productive, unproductive,
            productive.Seconds + unproductive.Seconds == 0 ? 0 : (int)Math.Round(100.0 * productive.Seconds / (productive.Seconds + unproductive.Seconds)));
    }
}
