using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Typed reads of settings; a getter named Get{Group}{Name} reads the key "{group}.{name}".
/// </summary>
public static class GlobalAppSettingsExtensions
{
    /// <summary>
    /// "Windows", "CyveTor" or "OpenIdConnect"; the setup stores no value for Windows.
    /// </summary>
    public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("web.authentication.type");

    /// <summary>
    /// The Windows sign-in protocols (such as Negotiate, NTLM), or null for the default ones.
    /// </summary>
    public static string[]? AuthenticationProtocols(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string[]?>("web.authentication.protocols");

    public static string? GetEnvironmentEnvironmentId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("environment.environmentId");

    /// <summary>
    /// The server as a device, which its own timelines (such as the users' tag timelines) are homed
    /// on: its environment id ("server" unless environment.environmentId is set) and name
    /// (environment.deviceName, or the machine name).
    /// </summary>
    public static SystemEnvironment GetCurrentSystemEnvironment(this IGlobalAppSettingsSnapshot snapshot)
    {
        return new SystemEnvironment
        {
            { "environmentId", snapshot.GetEnvironmentEnvironmentId() ?? "server" },
            { "deviceName", snapshot.Get<string?>("environment.deviceName") ?? Environment.MachineName }
        };
    }

    public static SystemEnvironment GetEnvironment(this IGlobalAppSettingsSnapshot snapshot) => snapshot.GetCurrentSystemEnvironment();

    /// <summary>
    /// "SQLite" (the default), "PostgreSql" or "MsSql".
    /// </summary>
    public static string? GetDatabaseProvider(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("database.provider");

    /// <summary>
    /// The role of users who have none on the server; RegularUser (4) unless set.
    /// </summary>
    public static int GetPermissionsDefaultServerRoleId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int?>("permissions.defaultServerRoleId") ?? 4;

    /// <summary>
    /// The short name of the server's display language; English unless set.
    /// </summary>
    public static string GetDisplayLanguage(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("display.language") ?? "en";

    public static void SetDisplayLanguage(this IGlobalAppSettingsUpdater updater, string language) => updater.Update("display.language", language);

    /// <summary>
    /// Whether clients may add tags to a combination of the approved list; off unless set.
    /// </summary>
    public static bool GetAllowAppendTags(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool?>("allowAppendTags") ?? false;

    public static void SetAllowAppendTags(this IGlobalAppSettingsUpdater updater, bool value) => updater.Update("allowAppendTags", value);

    public static bool GetAnnualLeaveAllowanceEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("leave.annualLeaveAllowanceEnabled");
}
