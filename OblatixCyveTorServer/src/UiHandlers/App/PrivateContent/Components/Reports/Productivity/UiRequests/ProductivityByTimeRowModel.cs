using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// A period (From..To, both included) with its productive and unproductive time.
/// </summary>
public record ProductivityByTimeRowModel(DateOnly From, DateOnly To, TimeSpanSeconds ProductiveTime, TimeSpanSeconds UnproductiveTime)
{
    public static ProductivityByTimeRowModel Create(ProductivityByTimeRow row) => new(row.From, row.To, row.ProductiveTime, row.UnproductiveTime);
}
