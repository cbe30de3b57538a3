namespace CyveTor.Server.Plugins.WebSource.Settings;

/// <summary>
/// The posted settings form: the fields "title" and "url".
/// </summary>
public class SettingsForm
{
    public string? Title { get; set; }

    public string? Url { get; set; }
}
