namespace CyveTor.Server.Plugins.WebSource.Settings;

/// <summary>
/// The address of the web source, which answers the activities of a time span.
/// </summary>
public record WebSourceSettings(string Url);
