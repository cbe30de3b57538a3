namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Changes settings of one scope. Nothing is stored before CommitAsync; disposing without it drops
/// the changes.
/// </summary>
public interface IGlobalAppSettingsUpdater : IDisposable
{
    T Get<T>(string key);

    void Update(string key, object? value);

    Task CommitAsync(CancellationToken cancellationToken = default);
}
