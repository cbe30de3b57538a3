using System.Reflection;

namespace Oblatix.CyveTor.Shared.SystemInformation;

/// <summary>
/// The running application's name and version. The program replaces Current at start.
/// </summary>
public class SystemInfo
{
    public static SystemInfo Current { get; set; } = new(Assembly.GetEntryAssembly() ?? typeof(SystemInfo).Assembly);

    public SystemInfo(Assembly assembly)
    {
        ApplicationName = assembly.GetName().Name!;
        ApplicationVersion = assembly.GetName().Version ?? new Version(0, 0);
    }

    public string ApplicationName { get; }

    public Version ApplicationVersion { get; }

    public string ApplicationVersionString => ApplicationVersion.ToString();

    public bool IsWindows() => OperatingSystem.IsWindows();
}
