namespace Oblatix.CyveTor.Server.ClientSettings;

/// <summary>
/// The computed client settings: for users with their own, and for everyone else.
/// </summary>
public class ClientSettingsCacheEntry
{
    public ClientSettingsCacheEntry(IReadOnlyDictionary<int, ClientSettingsCacheContent>? userSpecific, ClientSettingsCacheContent everyoneElse)
    {
        UserSpecific = userSpecific;
        EveryoneElse = everyoneElse;
    }

    public IReadOnlyDictionary<int, ClientSettingsCacheContent>? UserSpecific { get; }

    public ClientSettingsCacheContent EveryoneElse { get; }

    public bool IsDirty { get; set; }
}
