namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// A tag combination list as API version 2 sends it: combinations for everyone and for groups of
/// users.
/// </summary>
public class TagCombinationListResource
{
    public string[]? TagCombinations { get; set; }

    public UserTagCombinationListResource[]? UserTagCombinationLists { get; set; }
}
