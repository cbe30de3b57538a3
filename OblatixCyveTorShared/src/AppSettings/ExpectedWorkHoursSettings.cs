namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The hours everyone is expected to work a day, when enabled.
/// </summary>
public record ExpectedWorkHoursSettings(bool Enabled, double Hours);
