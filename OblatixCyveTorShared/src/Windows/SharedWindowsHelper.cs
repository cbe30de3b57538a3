namespace Oblatix.CyveTor.Shared.Windows;

public static class SharedWindowsHelper
{
    /// <summary>
    /// The NetBIOS name of the machine's domain, or the machine name when it is in none.
    /// </summary>
    public static string GetMachineNetBiosDomain() => Environment.UserDomainName;
}
