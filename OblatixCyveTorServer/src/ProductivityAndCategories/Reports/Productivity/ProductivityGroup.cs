/*
 * Turns an assignment into a productive or unproductive group with a translated name and a fixed
 * colour, or into none.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;

/// <summary>
/// Productive or unproductive time (Id the productivity type), green or red.
/// </summary>
public record ProductivityGroup(int Id, string Name, string Color) : IProductivityAndCategoriesGroup<ProductivityGroup>
{
    /// <summary>
    /// Ignore or any other type gives null. Id is the enum's integer value, and Single finds the
    /// name because ProductivityTypeNames lists each of the two types exactly once.
    /// </summary>
    public static ProductivityGroup? Create(AssignmentValue assignment, ITranslation translation, IGlobalAppSettingsSnapshot snapshot) =>
        assignment.ProductivityType is ProductivityType.Productive or ProductivityType.Unproductive
            ? new ProductivityGroup((int)assignment.ProductivityType, ProductivityTypeNames.Get(translation).Single(n => n.ProductivityType == assignment.ProductivityType).Name,
                assignment.ProductivityType == ProductivityType.Productive ? "#4CAF50" : "#F44336")
            : null;
}
