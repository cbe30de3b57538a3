namespace Oblatix.CyveTor.Shared.TimeZones;

/// <summary>
/// The time zones this system knows, by IANA id.
/// </summary>
public static class SystemTimeZones
{
    public static SystemTimeZone[] Get()
    {
        return TimeZoneInfo.GetSystemTimeZones()
            .Select(t => new SystemTimeZone(t.HasIanaId || !TimeZoneInfo.TryConvertWindowsIdToIanaId(t.Id, out var ianaId) ? t.Id : ianaId, t.DisplayName))
            .ToArray();
    }
}

public record SystemTimeZone(string IanaId, string DisplayName);
