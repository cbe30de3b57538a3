namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// A layer of stored settings above the global ones, such as one user's ("User", "12").
/// </summary>
public record SettingsScope(string Type, string Id);
