/*
 * Pairs a productivity type with its display name.
 */
namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

public record ProductivityTypeName(ProductivityType ProductivityType, string Name);
