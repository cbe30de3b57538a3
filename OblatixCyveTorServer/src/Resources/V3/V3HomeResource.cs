using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// The entry document of API version 3: links to the resources.
/// </summary>
public class V3HomeResource
{
    public IReadOnlyDictionary<string, string> Links { get; init; }

    /// <summary>
    /// Each link is set through the indexer, so a repeated key would silently overwrite the earlier
    /// link.
    /// </summary>
    public static V3HomeResource Create(IUris uris)
    {
        return new V3HomeResource
        {
            Links = new Dictionary<string, string>
            {
                ["self"] = uris.Home(),
                ["timelines"] = uris.Timelines(),
                ["environments"] = uris.Environments(),
                ["clientSettings"] = uris.ClientSettings(),
                ["clientState"] = uris.ClientState(),
                ["availableTagCombinationList"] = uris.AvailableTagCombinationList()
            }
        };
    }
}
