namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

/// <summary>
/// The server part of the trackers' deployment file: where they send their data, and as whom
/// (the password stored encrypted).
/// </summary>
public class ClientSettingsServerDto
{
    public string? Url { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }
}

/// <summary>
/// Where the trackers keep their data.
/// </summary>
public class ClientSettingsPathsDto
{
    public string? DataFolder { get; set; }
}
