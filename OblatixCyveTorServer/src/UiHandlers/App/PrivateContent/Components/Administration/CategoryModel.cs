/*
 * Builds a UI model from a category by copying its id, name and color. The category's IsDefault
 * flag becomes the model's IsReadOnly flag.
 */
using Oblatix.CyveTor.Shared.ProductivityAndCategories;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration
{
    public record CategoryModel(int Id, string Name, string Color, bool IsReadOnly)
    {
        public static CategoryModel Create(Category category)
        {
            return new CategoryModel(category.Id, category.Name, category.Color, category.IsDefault);
        }
    }
}
