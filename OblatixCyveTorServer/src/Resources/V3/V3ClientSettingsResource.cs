using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// The client settings of the user (their JSON as it is stored).
/// </summary>
public class V3ClientSettingsResource
{
    public IReadOnlyDictionary<string, string> Links { get; init; }

    public JToken Settings { get; init; }

    public static V3ClientSettingsResource Create(IUris uris, string content)
    {
        return new V3ClientSettingsResource
        {
            Links = new Dictionary<string, string> { ["self"] = uris.ClientSettings() },
            Settings = JToken.Parse(content)
        };
    }
}
