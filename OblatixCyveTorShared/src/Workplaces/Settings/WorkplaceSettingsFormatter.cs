using System.Net;

namespace Oblatix.CyveTor.Shared.Workplaces.Settings;

/// <summary>
/// The text forms of workplace rules.
/// </summary>
public static class WorkplaceSettingsFormatter
{
    public static string FormatWorkplaceRuleType(WorkplaceRuleType ruleType) => ruleType.ToString();

    /// <summary>
    /// An address ("192.168.1.10") or a network ("192.168.1.0/24"); without a prefix length the
    /// network is the address alone.
    /// </summary>
    public static bool TryParseIpAddress(string? text, out IPAddress? address, out int prefixLength)
    {
        address = null;
        prefixLength = 0;
        var parts = text?.Trim().Split('/') ?? [];
        if (parts.Length is < 1 or > 2 || !IPAddress.TryParse(parts[0], out var parsed) || parsed.ToString() != parts[0] && !parts[0].Contains(':'))
        {
            return false;
        }

        var maxPrefixLength = parsed.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? 128 : 32;
        if (parts.Length == 2 && (!int.TryParse(parts[1], out prefixLength) || prefixLength < 0 || prefixLength > maxPrefixLength))
        {
            return false;
        }

        address = parsed;
        prefixLength = parts.Length == 2 ? prefixLength : maxPrefixLength;
        return true;
    }
}
