namespace Oblatix.CyveTor.Shared.ProductivityAndCategories;

/// <summary>
/// A category of applications; the default ones cannot be changed.
/// </summary>
public record Category(int Id, string Name, string Color, bool IsDefault);

public static class CategoryIds
{
    public const int Ignore = 0;
}
