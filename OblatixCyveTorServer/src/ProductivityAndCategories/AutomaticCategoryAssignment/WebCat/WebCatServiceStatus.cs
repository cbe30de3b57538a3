namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;

/// <summary>
/// The error of the last automatic categorisation that failed, until it is cleared.
/// </summary>
public class WebCatServiceStatus
{
    public string? Error { get; set; }
}
