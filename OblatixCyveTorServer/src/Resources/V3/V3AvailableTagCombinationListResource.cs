using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// The tag combinations that outside sources offer.
/// </summary>
public class V3AvailableTagCombinationListResource
{
    public IReadOnlyDictionary<string, string> Links { get; init; }

    public TagCombination[] TagCombinations { get; init; }

    public bool IsUpdating { get; init; }

    /// <summary>
    /// The array is stored as given, not copied, so any later change to it shows in the resource.
    /// The self link points at the available list.
    /// </summary>
    public static V3AvailableTagCombinationListResource Create(TagCombination[] tagCombinations, IUris uris, bool isUpdating)
    {
        return new V3AvailableTagCombinationListResource
        {
            Links = new Dictionary<string, string> { ["self"] = uris.AvailableTagCombinationList() },
            TagCombinations = tagCombinations,
            IsUpdating = isUpdating
        };
    }
}
