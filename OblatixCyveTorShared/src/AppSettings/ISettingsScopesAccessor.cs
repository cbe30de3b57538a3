namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The settings scopes of the current context (the signed-in user's), or null for global only.
/// </summary>
public interface ISettingsScopesAccessor
{
    SettingsScope[]? Scopes { get; }
}
