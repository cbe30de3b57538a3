using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// A top application with its category's name and colour, its time, group and colour.
/// </summary>
public record CategoriesByTopApplicationsModel(string Name, string CategoryName, string CategoryColor, TimeSpanSeconds TotalTime, int GroupType, string GroupKey,
  string? IconHash, string Color) : ITopApplicationsModel;
