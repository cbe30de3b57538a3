using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The part of the day everyone must be at work, when enabled.
/// </summary>
public record RequiredPresenceSettings(bool Enabled, TimeOnlySeconds StartTimeOfDay, TimeOnlySeconds EndTimeOfDay);
