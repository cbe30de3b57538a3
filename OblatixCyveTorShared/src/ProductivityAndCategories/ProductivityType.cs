namespace Oblatix.CyveTor.Shared.ProductivityAndCategories;

/// <summary>
/// How the time of an application counts; None where nothing is assigned.
/// </summary>
public enum ProductivityType
{
    None,
    Ignore,
    Productive,
    Unproductive
}
