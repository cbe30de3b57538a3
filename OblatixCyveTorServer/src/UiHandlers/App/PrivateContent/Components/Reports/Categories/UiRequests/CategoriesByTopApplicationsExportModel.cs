/*
 * Immutable export row for top applications by category, holding an application name, its category
 * name and total time.
 */
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

public record CategoriesByTopApplicationsExportModel(string Name, string CategoryName, TimeSpanSeconds TotalTime) 
  : ITopApplicationsModel;
