using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Reads and writes the settings file itself (no defaults, no stored settings), as the setup does
/// before any database is there. After a commit the program's settings read the file again.
/// </summary>
public class SettingsFileUpdater(GlobalAppSettings globalAppSettings)
{
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public IGlobalAppSettingsSnapshot GetSnapshot() => new Snapshot(globalAppSettings.ReadSettingsFile());

    public Task<Updater> GetUpdaterAsync(CancellationToken cancellationToken = default) => Task.FromResult(new Updater(this));

    private async Task WriteAsync(IReadOnlyDictionary<string, object?> changes, CancellationToken cancellationToken)
    {
        var path = globalAppSettings.SettingsFilePath ?? throw new InvalidOperationException("The server was started without a settings file.");

        await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var settings = changes.Aggregate(globalAppSettings.ReadSettingsFile(), (s, change) => s.Update(change.Key, change.Value));
            await File.WriteAllTextAsync(path, settings.ToJson().ToString(Formatting.Indented), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }

        globalAppSettings.ReloadSettingsFile();
    }

    private class Snapshot(DynamicSettings settings) : IGlobalAppSettingsSnapshot
    {
        public T Get<T>(string key) => settings.Get<T>(key);

        public DynamicSettings GetDynamicSettings() => settings;
    }

    /// <summary>
    /// Changes to the settings file; nothing is written before CommitAsync.
    /// </summary>
    public class Updater(SettingsFileUpdater owner) : IDisposable
    {
        private readonly Dictionary<string, object?> _changes = new(StringComparer.OrdinalIgnoreCase);

        public void Update(string key, object? value, UpdateOptions options = UpdateOptions.None)
        {
            _changes[key] = options == UpdateOptions.OnlyEmpty && value is string { Length: 0 } ? null : value;
        }

        public Task CommitAsync(CancellationToken cancellationToken = default) => owner.WriteAsync(_changes, cancellationToken);

        public void Dispose()
        {
        }
    }
}
