using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Settings;

/// <summary>
/// The productivity types that can be assigned, with their names in the translation.
/// </summary>
public static class ProductivityTypeNames
{
    public static IEnumerable<ProductivityTypeName> Get(ITranslation translation) =>
        new[] { ProductivityType.Ignore, ProductivityType.Productive, ProductivityType.Unproductive }
            .Select(t => new ProductivityTypeName(t, translation.Translate($"productivity.{t.ToString().ToLowerInvariant()}")));
}
