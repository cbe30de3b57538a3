namespace Oblatix.CyveTor.Shared.Workplaces.Settings;

/// <summary>
/// What a workplace rule matches: the address the server sees (Ip) or the device's own (LocalIp).
/// </summary>
public enum WorkplaceRuleType
{
    Ip,
    LocalIp
}
