/*
 * Holds client settings as raw JSON, one global document plus per-profile documents, and turns
 * either into a DTO on demand.
 */
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.ClientSettings;

public record ClientSettings(
    string Content,
    bool Enabled,
    string Global,
    IReadOnlyList<ClientSettingsProfile> Profiles)
{
    public ClientSettingsDto DeserializeGlobal()
    {
        return Deserialize(Global);
    }

    public ClientSettingsDto DeserializeProfile(string id)
    {
        // A null profile list or an unknown id gives null content, which becomes an empty DTO.
        var profileContent = Profiles?.FirstOrDefault(p => p.Id == id)?.Content;

        return Deserialize(profileContent);
    }

    private ClientSettingsDto Deserialize(string? content)
    {
         return content != null ? JsonConvert.DeserializeObject<ClientSettingsDto>(content) : new ClientSettingsDto();
    }
}
