namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// The tag combinations of a group of users (by user name).
/// </summary>
public class UserTagCombinationListResource
{
    public string[] Users { get; set; } = [];

    public string[] TagCombinations { get; set; } = [];
}
