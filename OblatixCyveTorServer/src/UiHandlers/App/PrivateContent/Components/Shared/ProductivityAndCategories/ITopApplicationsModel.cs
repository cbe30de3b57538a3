using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;

/// <summary>
/// A row of a top applications list, which is sorted by its total time.
/// </summary>
public interface ITopApplicationsModel
{
    TimeSpanSeconds TotalTime { get; }
}
