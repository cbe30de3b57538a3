/*
 * Turns an application's assignment into its category group for the categories reports, or into
 * none.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;

/// <summary>
/// The time of a category (but Ignore), in the category's colour.
/// </summary>
public record CategoryGroup(int Id, string Name, string Color) : IProductivityAndCategoriesGroup<CategoryGroup>
{
  /// <summary>
  /// Gives null for no category, for Ignore, and for an id missing from the configured categories;
  /// the name comes from the translated category list.
  /// </summary>
  public static CategoryGroup? Create(AssignmentValue assignment, ITranslation translation, IGlobalAppSettingsSnapshot snapshot) =>
    assignment.CategoryId is { } id and not CategoryIds.Ignore && snapshot.GetCategories(translation).FirstOrDefault(c => c.Id == id) is { } category
      ? new CategoryGroup(category.Id, category.Name, category.Color)
      : null;
}
