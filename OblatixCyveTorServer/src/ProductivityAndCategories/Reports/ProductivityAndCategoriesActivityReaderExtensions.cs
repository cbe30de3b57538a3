/*
 * Adds a string-keyed overload of GetActivitiesAsync to ProductivityAndCategoriesActivityReader. A
 * caller holding only a timeline type name gets activities from the generic reader, grouped either
 * by productivity or by category.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

public static class ProductivityAndCategoriesActivityReaderExtensions
{
    extension(ProductivityAndCategoriesActivityReader activityReader)
    {
        public IAsyncEnumerable<IProductivityAndCategoriesActivity> GetActivitiesAsync(string timelineType,
            int userId, DateTime fromTime, DateTime toTime, CancellationToken cancellationToken = default)
        {
            // Names must match exactly, case included. Any other value, null too, throws
            // ArgumentException at call time, before the reader is reached.
            return timelineType switch
            {
                "CyveTor/Productivity" => activityReader.GetActivitiesAsync<ProductivityGroup>(userId,
                    fromTime, toTime, cancellationToken),
                "CyveTor/Categories"
                    => activityReader.GetActivitiesAsync<CategoryGroup>(userId, fromTime, toTime, cancellationToken),
                _ => throw new ArgumentException($"Invalid value: {timelineType}", nameof(timelineType))
            };
        }
    }
}
