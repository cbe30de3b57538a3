/*
 * Defines the categories report response and a settings-snapshot extension that picks the
 * categories a report shows.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Timelines;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// <para>Report consists of categories.</para> 
/// </summary>
public record GetCategoriesReportResponse(
  CategoryModel[] Categories,
  CategoriesByHourModel CategoriesByHour,
  int[] ChartCategoryDisplayOrder,
  CategoriesByTeamsOrUsersModel[] CategoriesByUser,
  CategoriesByTeamsOrUsersModel[] CategoriesByTeam);

public static class GlobalAppSettingsSnapshotCategoriesExtensions
{
  /// <summary>
  /// Drops the category whose Id equals CategoryIds.Ignore and sorts the rest by Name, so the
  /// ignored category never appears in report models or charts.
  /// </summary>
  public static IEnumerable<Category> GetReportCategories(
    this IGlobalAppSettingsSnapshot snapshot, 
    ITranslation? translation)
    => snapshot.GetCategories(translation)
      .Where(c => c.Id != CategoryIds.Ignore)
      .OrderBy(c => c.Name);
}
