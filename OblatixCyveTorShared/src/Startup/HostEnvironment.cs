namespace Oblatix.CyveTor.Shared.Startup;

/// <summary>
/// Where the program runs: on premise (the default) or in the cloud, and the folder that holds its
/// data (databases, logs, screenshots, the key file). The program sets DataFolder at start.
/// </summary>
public static class HostEnvironment
{
    public static HostEnvironmentType Type { get; set; } = HostEnvironmentType.OnPremise;

    public static string DataFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");
}
