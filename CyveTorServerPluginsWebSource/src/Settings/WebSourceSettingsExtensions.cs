/*
 * Reads and writes the web source connection list stored under one settings key, through either a
 * read-only snapshot or an updater. Lookups by id take the first match. Every write replaces the
 * whole array.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.WebSource.Settings;

/// <summary>
/// The user's web source connections, kept in the user's setting webSource.connections.
/// </summary>
public static class WebSourceSettingsExtensions
{
    private const string Key = "webSource.connections";

    public static WebSourceConnection[]? GetWebSourceConnections(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<WebSourceConnection[]?>(Key);

    /// <summary>
    /// Null both when no list is stored and when no connection has the id.
    /// </summary>
    public static WebSourceConnection? GetWebSourceConnection(this IGlobalAppSettingsSnapshot snapshot, string id) =>
        snapshot.GetWebSourceConnections()?.FirstOrDefault(c => c.Id == id);

    public static WebSourceConnection[]? GetWebSourceConnections(this IGlobalAppSettingsUpdater updater) => updater.Get<WebSourceConnection[]?>(Key);

    public static WebSourceConnection? GetWebSourceConnection(this IGlobalAppSettingsUpdater updater, string id) =>
        updater.GetWebSourceConnections()?.FirstOrDefault(c => c.Id == id);

    /// <summary>
    /// Drops any entry with the same id and appends the new one, so saving moves that connection to
    /// the end: [a, b] with a saved again gives [b, a'].
    /// </summary>
    public static void SetWebSourceConnection(this IGlobalAppSettingsUpdater updater, WebSourceConnection connection) =>
        updater.Update(Key, (updater.GetWebSourceConnections() ?? []).Where(c => c.Id != connection.Id).Append(connection).ToArray());

    /// <summary>
    /// An id that is not in the list leaves the array unchanged, but it is still written back.
    /// </summary>
    public static void DeleteWebSourceConnection(this IGlobalAppSettingsUpdater updater, string id) =>
        updater.Update(Key, (updater.GetWebSourceConnections() ?? []).Where(c => c.Id != id).ToArray());
}
