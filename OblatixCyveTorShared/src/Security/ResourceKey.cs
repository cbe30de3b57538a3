namespace Oblatix.CyveTor.Shared.Security;

/// <summary>
/// A resource that roles are given on, written as "Type:Id" ("Server:0", "Team:12").
/// </summary>
public record ResourceKey(ResourceType Type, string Id)
{
    public static readonly ResourceKey Server = new(ResourceType.Server, "0");

    public static ResourceKey Team(int teamId) => new(ResourceType.Team, teamId.ToString());

    public string Format() => $"{Type}:{Id}";

    public static ResourceKey Parse(string value)
    {
        var separator = value.IndexOf(':');
        return new ResourceKey(Enum.Parse<ResourceType>(value[..separator]), value[(separator + 1)..]);
    }
}
