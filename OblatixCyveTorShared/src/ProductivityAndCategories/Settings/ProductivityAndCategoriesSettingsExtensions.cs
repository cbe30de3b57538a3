/*
 * Reads and writes the productivity settings through extension methods on a snapshot or an
 * updater, each bound to one settings key. Getters of an array read a null or unset key as an
 * empty array, so callers never get null. Deleting writes null to the key, which the matching
 * getter then reads as empty. The default categories live in code, so no setting can change or
 * remove them.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

/// <summary>
/// The categories (the default ones, those added by hand, productivity.customCategories, and those
/// the automatic categorisation found, productivity.automaticCategories), whether the automatic
/// categorisation is on, and the assignments of applications (productivity.assignments).
/// </summary>
public static class ProductivityAndCategoriesSettingsExtensions
{
    /// <summary>
    /// The built-in categories with fixed ids 0 to 3, where 0 is Ignore; the names are translation
    /// keys, translated each time they are read.
    /// </summary>
    private static readonly (int Id, string Key, string Color)[] DefaultCategories =
    [
        (CategoryIds.Ignore, "categories.ignore", "#9E9E9E"),
        (1, "categories.work", "#4CAF50"),
        (2, "categories.communication", "#2196F3"),
        (3, "categories.entertainment", "#FF9800")
    ];

    public static IEnumerable<Category> GetCategories(this IGlobalAppSettingsSnapshot snapshot, ITranslation translation)
    {
        // Defaults come first, then the custom categories, then the automatic ones, joined as they
        // are.
        return DefaultCategories.Select(c => new Category(c.Id, translation.Translate(c.Key), c.Color, true))
            .Concat(snapshot.Get<Category[]?>("productivity.customCategories") ?? [])
            .Concat(snapshot.GetAutomaticCategories());
    }

    /// <summary>
    /// A null or unset key reads as an empty array.
    /// </summary>
    public static Category[] GetAutomaticCategories(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<Category[]?>("productivity.automaticCategories") ?? [];

    public static void SetAutomaticCategories(this IGlobalAppSettingsUpdater updater, Category[] categories) => updater.Update("productivity.automaticCategories", categories);

    /// <summary>
    /// Writes null, which GetAutomaticCategories then reads as an empty array.
    /// </summary>
    public static void DeleteAutomaticCategories(this IGlobalAppSettingsUpdater updater) => updater.Update("productivity.automaticCategories", null);

    /// <summary>
    /// Only the custom list is cleared; the default categories stay because they come from code.
    /// </summary>
    public static void DeleteCustomCategories(this IGlobalAppSettingsUpdater updater) => updater.Update("productivity.customCategories", null);

    public static bool GetAutomaticCategoriesEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("productivity.automaticCategoriesEnabled");

    public static void SetAutomaticCategoriesEnabled(this IGlobalAppSettingsUpdater updater, bool enabled) => updater.Update("productivity.automaticCategoriesEnabled", enabled);

    /// <summary>
    /// A null or unset key reads as an empty array.
    /// </summary>
    public static Assignment[] GetProductivityAssignments(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<Assignment[]?>("productivity.assignments") ?? [];

    /// <summary>
    /// Replaces the whole stored list, so callers must pass every assignment, not only the changed
    /// ones.
    /// </summary>
    public static void SetProductivityAssignments(this IGlobalAppSettingsUpdater updater, Assignment[] assignments) => updater.Update("productivity.assignments", assignments);
}
