/*
 * Keeps the settings in layers and hands out snapshots, updaters and change notifications. Merge
 * builds one DynamicSettings for each request: the defaults with the file on top, then the stored
 * global settings, then each scope's stored settings in order, then every read-only source, each
 * layer overriding the keys below it. Updaters only gather changes. CommitAsync applies them to
 * one scope's stored settings, saves them to the database when one is set, swaps the in-memory
 * map, and then notifies both observables. A snapshot holds the merged settings of its moment, so
 * later commits don't change it.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The program's settings in layers, each above the one before: the built-in defaults, the
/// settings file, the stored global settings, the stored settings of each scope asked for (such
/// as a user's), and read-only sources added while the program runs.
/// </summary>
public class GlobalAppSettings : IObservable<IGlobalAppSettingsSnapshot>
{
    /// <summary>
    /// The lowest stored layer, always merged first; an updater given no scopes writes here.
    /// </summary>
    private static readonly SettingsScope GlobalScope = new("Global", "");

    private readonly object _lock = new();
    /// <summary>
    /// Serializes commits, so two updaters of one scope can't both read the same stored values and
    /// then overwrite each other's changes. _lock can't do this, since the database save is
    /// awaited.
    /// </summary>
    private readonly SemaphoreSlim _commitLock = new(1, 1);
    private readonly Subject<SettingsScope> _scopeUpdated = new();
    private readonly Subject<IGlobalAppSettingsSnapshot> _changed = new();
    private DynamicSettings _file;
    /// <summary>
    /// Replaced whole under _lock and never changed in place, so GetStored and Merge read it
    /// without the lock and always see one complete map.
    /// </summary>
    private ImmutableDictionary<SettingsScope, DynamicSettings> _stored = ImmutableDictionary<SettingsScope, DynamicSettings>.Empty;
    private ImmutableList<ISettingsSource> _readOnlySources = ImmutableList<ISettingsSource>.Empty;
    private DocumentDatabase? _database;

    public GlobalAppSettings(string? settingsFilePath)
    {
        SettingsFilePath = settingsFilePath;
        _file = ReadSettingsFile();
    }

    public string? SettingsFilePath { get; }

    public DynamicSettings Defaults { get; } = new DynamicSettings()
        .Update("web.authentication.type", "Windows")
        .Update("database.provider", "SQLite");

    /// <summary>
    /// Gives the scopes of the current context to snapshots and updaters that are not told theirs.
    /// </summary>
    public ISettingsScopesAccessor? ScopesAccessor { get; set; }

    /// <summary>
    /// Fires with the scope whose stored settings were committed.
    /// </summary>
    public IObservable<SettingsScope> ScopeUpdatedObservable => _scopeUpdated.AsObservable();

    /// <summary>
    /// Loads the stored settings of every scope from the core database, where commits are saved
    /// from now on.
    /// </summary>
    public async Task UseDatabaseAsync(DocumentDatabase database, CancellationToken cancellationToken)
    {
        // Read before taking _lock, which can't be held across an await. The loaded map replaces
        // any stored settings held so far.
        var stored = await database.GetAllAsync<StoredSettings>(StoredSettings.DocumentType, cancellationToken).ConfigureAwait(false);

        lock (_lock)
        {
            _database = database;
            _stored = stored.ToImmutableDictionary(s => s.Scope, s => DynamicSettings.FromJson(s.Values));
        }
    }

    /// <summary>
    /// Reads the settings file again, after it was written.
    /// </summary>
    public void ReloadSettingsFile()
    {
        _file = ReadSettingsFile();
        _changed.OnNext(GetSnapshotForGlobalScope());
    }

    public IGlobalAppSettingsSnapshot GetSnapshot(SettingsScope[]? scopes = null, bool useAccessor = true)
    {
        return new Snapshot(Merge(ResolveScopes(scopes, useAccessor)));
    }

    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope() => GetSnapshot(null, false);

    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken = default)
    {
        return GetUpdaterAsync(ResolveScopes(null, true), cancellationToken);
    }

    /// <summary>
    /// The updater writes to the last of the scopes, or to the global settings when there are none.
    /// </summary>
    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(SettingsScope[] scopes, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IGlobalAppSettingsUpdater>(new Updater(this, scopes));
    }

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
    {
        return GetUpdaterAsync([], cancellationToken);
    }

    public void AddReadOnlySource(ISettingsSource source)
    {
        ImmutableInterlocked.Update(ref _readOnlySources, s => s.Add(source));
        _changed.OnNext(GetSnapshotForGlobalScope());
    }

    /// <summary>
    /// Observers get the global snapshot after every change.
    /// </summary>
    public IDisposable Subscribe(IObserver<IGlobalAppSettingsSnapshot> observer) => _changed.Subscribe(observer);

    internal DynamicSettings ReadSettingsFile()
    {
        return SettingsFilePath != null && File.Exists(SettingsFilePath)
            ? DynamicSettings.FromJson(JObject.Parse(File.ReadAllText(SettingsFilePath)))
            : new DynamicSettings();
    }

    private SettingsScope[] ResolveScopes(SettingsScope[]? scopes, bool useAccessor)
    {
        // Explicit scopes win, even an empty array. Otherwise the accessor's scopes are used when
        // useAccessor is set. With neither, the result is no scopes, which leaves only the global
        // layer.
        return scopes ?? (useAccessor ? ScopesAccessor?.Scopes : null) ?? [];
    }

    private DynamicSettings GetStored(SettingsScope scope) => _stored.GetValueOrDefault(scope) ?? new DynamicSettings();

    private DynamicSettings Merge(SettingsScope[] scopes, SettingsScope? changedScope = null, DynamicSettings? changedValues = null)
    {
        // Example: the defaults give database.provider "SQLite", the file gives "PostgreSql", and
        // no stored layer sets it, so the result is "PostgreSql"; a read-only source setting it
        // would win over all. For an updater's Get, its scope's layer is swapped for the values
        // with pending changes applied.
        return new[] { GlobalScope }.Concat(scopes)
            .Select(s => s == changedScope ? changedValues! : GetStored(s))
            .Concat(_readOnlySources.Select(s => s.Settings))
            .Aggregate(Defaults.Merge(_file), (merged, layer) => merged.Merge(layer));
    }

    private async Task CommitAsync(SettingsScope scope, IReadOnlyDictionary<string, object?> changes, CancellationToken cancellationToken)
    {
        await _commitLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Changes are applied to the values stored now, inside the commit lock; a null value
            // removes the key.
            var values = Apply(GetStored(scope), changes);

            if (_database != null)
            {
                // The document id joins type and id, as "User:12". The save comes before the
                // in-memory swap, so a save that throws leaves the held settings unchanged.
                await _database.SaveAsync(StoredSettings.DocumentType, $"{scope.Type}:{scope.Id}", new StoredSettings(scope, values.ToJson()), cancellationToken).ConfigureAwait(false);
            }

            lock (_lock)
            {
                _stored = _stored.SetItem(scope, values);
            }
        }
        finally
        {
            _commitLock.Release();
        }

        // Raised only once the new values are in _stored, so a snapshot an observer takes already
        // shows them.
        _scopeUpdated.OnNext(scope);
        _changed.OnNext(GetSnapshotForGlobalScope());
    }

    private static DynamicSettings Apply(DynamicSettings settings, IReadOnlyDictionary<string, object?> changes)
    {
        return changes.Aggregate(settings, (s, change) => s.Update(change.Key, change.Value));
    }

    private record StoredSettings(SettingsScope Scope, JObject Values)
    {
        public const string DocumentType = "Settings";
    }

    private class Snapshot(DynamicSettings settings) : IGlobalAppSettingsSnapshot
    {
        public T Get<T>(string key) => settings.Get<T>(key);

        public DynamicSettings GetDynamicSettings() => settings;
    }

    private class Updater(GlobalAppSettings owner, SettingsScope[] scopes) : IGlobalAppSettingsUpdater
    {
        /// <summary>
        /// The last scope is taken as the one written, such as a user's; with no scopes the changes
        /// go to the global layer.
        /// </summary>
        private readonly SettingsScope _scope = scopes.LastOrDefault() ?? GlobalScope;
        /// <summary>
        /// A later Update for a key that differs only in case replaces the earlier value.
        /// </summary>
        private readonly Dictionary<string, object?> _changes = new(StringComparer.OrdinalIgnoreCase);

        public T Get<T>(string key)
        {
            // Shows pending changes without storing them, by merging with this scope's layer
            // replaced by stored values plus changes.
            return owner.Merge(scopes, _scope, Apply(owner.GetStored(_scope), _changes)).Get<T>(key);
        }

        public void Update(string key, object? value) => _changes[key] = value;

        public Task CommitAsync(CancellationToken cancellationToken = default)
        {
            return owner.CommitAsync(_scope, _changes, cancellationToken);
        }

        /// <summary>
        /// Nothing is held to release; uncommitted changes are dropped with the object.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
