namespace Oblatix.CyveTor.Shared.Security;

/// <summary>
/// What a role applies to: the whole server, one team, or one collection.
/// </summary>
public enum ResourceType
{
    Server,
    Team,
    Collection
}
