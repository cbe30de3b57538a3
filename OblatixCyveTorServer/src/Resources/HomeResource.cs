/*
 * Builds the API's entry document: four named links, each mapped to the URI that the given IUris
 * returns for it.
 */
using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// The entry document of API version 2: links to the resources.
/// </summary>
public class HomeResource
{
    /// <summary>
    /// This is init-only, so the set of links is fixed once Create has filled it in.
    /// </summary>
    public IReadOnlyDictionary<string, string> Links { get; init; }

    public static HomeResource Create(IUris uris)
    {
        return new HomeResource
        {
            Links = new Dictionary<string, string>
            {
                ["self"] = uris.Home(),
                ["timelines"] = uris.Timelines(),
                ["clientState"] = uris.ClientState(),
                ["tagCombinationList"] = uris.TagCombinationList()
            }
        };
    }
}
