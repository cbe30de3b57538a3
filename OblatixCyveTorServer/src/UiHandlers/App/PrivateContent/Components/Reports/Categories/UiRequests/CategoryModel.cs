/*
 * Category view model with id, name and color, which Create copies from a shared Category.
 */
using Oblatix.CyveTor.Shared.ProductivityAndCategories;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

public record CategoryModel(int Id, string Name, string Color)
{
  public static CategoryModel Create(Category category) =>
    new(category.Id, category.Name, category.Color);
}
