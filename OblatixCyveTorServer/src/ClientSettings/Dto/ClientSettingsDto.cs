namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

/// <summary>
/// The parts of the desktop clients' settings JSON that the server reads.
/// </summary>
public class ClientSettingsDto
{
    public ClientSettingsTrackingDto? Tracking { get; set; }

    public ClientSettingsLicensingDto? Licensing { get; set; }
}

public class ClientSettingsTrackingDto
{
    public bool? AllowDeleteTrackedDataAndScreenshots { get; set; }
}

public class ClientSettingsLicensingDto
{
    public string? License { get; set; }
}
