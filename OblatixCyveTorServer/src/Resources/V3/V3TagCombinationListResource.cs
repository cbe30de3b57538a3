using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// A tag combination list: combinations for everyone, and for groups of users.
/// </summary>
public class V3TagCombinationListResource
{
    public IReadOnlyDictionary<string, string>? Links { get; set; }

    public string[]? TagCombinations { get; set; }

    public UserTagCombinationListResource[]? UserTagCombinationLists { get; set; }

    /// <summary>
    /// Holds only the combinations for everyone; UserTagCombinationLists stays null.
    /// </summary>
    public static V3TagCombinationListResource Create(IUris uris, string[] tagCombinations)
    {
        return new V3TagCombinationListResource
        {
            Links = new Dictionary<string, string> { ["self"] = uris.TagCombinationList() },
            TagCombinations = tagCombinations
        };
    }

    /// <summary>
    /// A null list gives a resource with only the self link, and with null TagCombinations and
    /// UserTagCombinationLists.
    /// </summary>
    public static V3TagCombinationListResource CreateV3TagCombinationListResource(TagCombinationListResource tagCombinationList, IUris uris)
    {
        return new V3TagCombinationListResource
        {
            Links = new Dictionary<string, string> { ["self"] = uris.TagCombinationList() },
            TagCombinations = tagCombinationList?.TagCombinations,
            UserTagCombinationLists = tagCombinationList?.UserTagCombinationLists
        };
    }
}
