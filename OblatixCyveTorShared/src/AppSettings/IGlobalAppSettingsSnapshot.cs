namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// An unchanging view of the settings as they were when it was taken, for some scopes.
/// </summary>
public interface IGlobalAppSettingsSnapshot
{
    T Get<T>(string key);

    DynamicSettings GetDynamicSettings();
}
