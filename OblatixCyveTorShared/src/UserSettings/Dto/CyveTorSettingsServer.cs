namespace Oblatix.CyveTor.Shared.UserSettings.Dto;

/// <summary>
/// A server in the trackers' older settings form: its address, the account, and what is published
/// to it.
/// </summary>
public class CyveTorSettingsServer
{
    public string? Url { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }

    public bool PublishScreenshots { get; set; }

    public CyveTorSettingsServerPublishedTimeline[]? PublishedTimelines { get; set; }
}

public class CyveTorSettingsServerPublishedTimeline
{
    public string TimelineType { get; set; }

    public string? TimelineHome { get; set; }
}
