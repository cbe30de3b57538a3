/*
 * Stored web-source connection linking its id, name, timeline key and settings.
 */
namespace CyveTor.Server.Plugins.WebSource.Settings;

public record WebSourceConnection(string Id, string Name, string TimelineKey, WebSourceSettings? Settings);
