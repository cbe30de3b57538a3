namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

/// <summary>
/// A named set of client settings (JSON) that can be switched on.
/// </summary>
public record ClientSettingsProfile(string Id, string? Content, bool Enabled);
