/*
 * Wraps the settings snapshot and updater with typed getters and setters per key, so callers need
 * not spell out keys or defaults. Most getters read a nullable type and fall back to a fixed
 * default when the key has no value. Setters only stage a change on the updater, which stores
 * nothing until its CommitAsync runs. A few reads combine keys: the server URL falls back to the
 * listening URL, export settings mix export and display keys, and the time zone falls back to the
 * system's own.
 */
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Typed reads and writes of the general, display, export, work-time and password settings; a
/// getter named Get{Group}{Name} reads the key "{group}.{name}".
/// </summary>
public static class SharedGlobalAppSettingsExtensions
{
    /// <summary>
    /// The address trackers reach the server at: the one set, or else the one it listens on.
    /// </summary>
    public static string? GetActualServerUrl(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("web.serverUrl") ?? snapshot.Get<string?>("web.listeningUrl");

    /// <summary>
    /// The address belongs to the whole server, so tenants cannot change it.
    /// </summary>
    public static bool CanUpdateServerUrl(this IGlobalAppSettingsSnapshot snapshot) => !snapshot.Get<bool>("multitenancy.enabled");

    /// <summary>
    /// Same multitenancy test as the snapshot version, read through the updater so the check can
    /// sit next to the change it guards.
    /// </summary>
    public static bool CanUpdateServerUrl(this IGlobalAppSettingsUpdater updater) => !updater.Get<bool>("multitenancy.enabled");

    /// <summary>
    /// Stages the URL that GetActualServerUrl then prefers over the listening URL.
    /// </summary>
    public static void SetServerUrl(this IGlobalAppSettingsUpdater updater, string url) => updater.Update("web.serverUrl", url);

    /// <summary>
    /// Stages the device name that GetCurrentSystemEnvironment uses in place of the machine name.
    /// </summary>
    public static void SetEnvironmentDeviceName(this IGlobalAppSettingsUpdater updater, string deviceName) => updater.Update("environment.deviceName", deviceName);

    /// <summary>
    /// Defaults to year-month-day with dashes, which the export's display format also builds on.
    /// </summary>
    public static string GetDisplayDateFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("display.dateFormat") ?? "yyyy-MM-dd";

    public static void SetDisplayDateFormat(this IGlobalAppSettingsUpdater updater, string dateFormat) => updater.Update("display.dateFormat", dateFormat);

    /// <summary>
    /// Defaults to a point when no separator is stored.
    /// </summary>
    public static string GetDisplayDecimalSeparator(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("display.decimalSeparator") ?? ".";

    public static void SetDisplayDecimalSeparator(this IGlobalAppSettingsUpdater updater, string decimalSeparator) => updater.Update("display.decimalSeparator", decimalSeparator);

    /// <summary>
    /// Defaults to the 24-hour clock when no format is stored.
    /// </summary>
    public static DisplayHourFormat GetDisplayHourFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DisplayHourFormat?>("display.hourFormat") ?? DisplayHourFormat.Format24;

    /// <summary>
    /// Takes a flag, not the enum: true stages Format24, false stages Format12.
    /// </summary>
    public static void SetDisplayHourFormat(this IGlobalAppSettingsUpdater updater, bool hourFormat24) => updater.Update("display.hourFormat", hourFormat24 ? DisplayHourFormat.Format24 : DisplayHourFormat.Format12);

    public static TimeSpanFormat GetDisplayStatisticsTimeSpanFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<TimeSpanFormat?>("display.statisticsTimeSpanFormat") ?? TimeSpanFormat.HoursAndMinutes;

    /// <summary>
    /// True stages Decimal; false stages HoursAndMinutes, the same value the getter falls back to.
    /// </summary>
    public static void SetDisplayStatisticsTimeSpanFormat(this IGlobalAppSettingsUpdater updater, bool useDecimalHourFormat) => updater.Update("display.statisticsTimeSpanFormat", useDecimalHourFormat ? TimeSpanFormat.Decimal : TimeSpanFormat.HoursAndMinutes);

    /// <summary>
    /// A comma unless set; QuoteCsvField quotes any field that contains the delimiter.
    /// </summary>
    public static string GetExportCsvDelimiter(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("export.csvDelimiter") ?? ",";

    public static void SetExportCsvDelimiter(this IGlobalAppSettingsUpdater updater, string csvDelimiter) => updater.Update("export.csvDelimiter", csvDelimiter);

    /// <summary>
    /// Display unless set, so exports follow the display date format by default.
    /// </summary>
    public static ExportDateTimeFormat GetExportDateTimeFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ExportDateTimeFormat?>("export.dateTimeFormat") ?? ExportDateTimeFormat.Display;

    /// <summary>
    /// Bundles the export keys with the display date and hour formats; HourFormat24 is true only
    /// for Format24, so Format12 yields 12-hour times in the export.
    /// </summary>
    public static ExportSettings GetExportSettings(this IGlobalAppSettingsSnapshot snapshot) =>
        new(snapshot.GetExportCsvDelimiter(), snapshot.GetExportDateTimeFormat(), snapshot.GetDisplayDateFormat(), snapshot.GetDisplayHourFormat() == DisplayHourFormat.Format24);

    public static void SetExportDateTimeFormat(this IGlobalAppSettingsUpdater updater, ExportDateTimeFormat format) => updater.Update("export.dateTimeFormat", format);

    /// <summary>
    /// Monday unless set.
    /// </summary>
    public static DayOfWeek GetGeneralFirstDayOfWeek(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DayOfWeek?>("general.firstDayOfWeek") ?? DayOfWeek.Monday;

    public static void SetGeneralFirstDayOfWeek(this IGlobalAppSettingsUpdater updater, DayOfWeek firstDayOfWeek) => updater.Update("general.firstDayOfWeek", firstDayOfWeek);

    /// <summary>
    /// The IANA id of the server's time zone, or null for the system's own.
    /// </summary>
    public static string? GetGeneralTimeZoneId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string?>("general.timeZoneId");

    /// <summary>
    /// The server's time zone, or the system's own when none is set (or it is not known here).
    /// </summary>
    public static TimeZoneInfo GetTimeZoneInfoOrLocal(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.GetGeneralTimeZoneId() is { } id && TimeZoneInfo.TryFindSystemTimeZoneById(id, out var timeZone) ? timeZone : TimeZoneInfo.Local;

    /// <summary>
    /// Takes null as well as an id and stages it unchanged.
    /// </summary>
    public static void SetGeneralTimeZoneId(this IGlobalAppSettingsUpdater updater, string? timeZoneId) => updater.Update("general.timeZoneId", timeZoneId);

    /// <summary>
    /// A top-level key with no group, unlike most getters here.
    /// </summary>
    public static bool GetNoDataModalClosed(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("noDataModalClosed");

    /// <summary>
    /// Always stages true; nothing in this class stages false.
    /// </summary>
    public static void SetNoDataModalClosed(this IGlobalAppSettingsUpdater updater) => updater.Update("noDataModalClosed", true);

    /// <summary>
    /// The key is in the display group although the method name leaves the group out.
    /// </summary>
    public static bool GetIsLeftMenuCollapsed(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("display.isLeftMenuCollapsed");

    public static void SetIsLeftMenuCollapsed(this IGlobalAppSettingsUpdater updater, bool isLeftMenuCollapsed) => updater.Update("display.isLeftMenuCollapsed", isLeftMenuCollapsed);

    /// <summary>
    /// The leave flags read a plain bool, without the fixed fallback that the nullable reads above
    /// apply.
    /// </summary>
    public static bool GetLeaveApprovalRequired(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("leave.approvalRequired");

    public static bool GetUsersCanSeeOtherUsersLeaves(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("leave.usersCanSeeOtherUsersLeaves");

    /// <summary>
    /// The only leave flag with a setter in this class.
    /// </summary>
    public static void SetUsersCanSeeOtherUsersLeaves(this IGlobalAppSettingsUpdater updater, bool value) => updater.Update("leave.usersCanSeeOtherUsersLeaves", value);

    public static bool GetTeamContentEditorCanSkipApproval(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("leave.teamContentEditorCanSkipApproval");

    public static bool GetHalfDayLeaveEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("leave.halfDayLeaveEnabled");

    /// <summary>
    /// Pairs with GetPermissionsDefaultServerRoleId, which falls back to 4 when nothing is stored.
    /// </summary>
    public static void SetPermissionsDefaultServerRoleId(this IGlobalAppSettingsUpdater updater, int roleId) => updater.Update("permissions.defaultServerRoleId", roleId);

    /// <summary>
    /// The fewest characters a password may have; 8 unless set.
    /// </summary>
    public static int GetPasswordPolicyMinLength(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int?>("passwordPolicy.minLength") ?? 8;

    public static void SetPasswordPolicyMinLength(this IGlobalAppSettingsUpdater updater, int minLength) => updater.Update("passwordPolicy.minLength", minLength);

    /// <summary>
    /// Of how many character groups (lower case, upper case, digits, others) a password must have
    /// characters; none unless set.
    /// </summary>
    public static int GetPasswordPolicyMinCharacterGroups(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int?>("passwordPolicy.minCharacterGroups") ?? 0;

    public static void SetPasswordPolicyMinCharacterGroups(this IGlobalAppSettingsUpdater updater, int minCharacterGroups) => updater.Update("passwordPolicy.minCharacterGroups", minCharacterGroups);

    /// <summary>
    /// When unset, gives a disabled window from 32400 to 61200 seconds into the day, that is 09:00
    /// to 17:00.
    /// </summary>
    public static RequiredPresenceSettings GetWorkTimeRequiredPresence(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<RequiredPresenceSettings?>("workTime.requiredPresence") ?? new RequiredPresenceSettings(false, new TimeOnlySeconds(9 * 3600), new TimeOnlySeconds(17 * 3600));

    public static void SetWorkTimeRequiredPresence(this IGlobalAppSettingsUpdater updater, RequiredPresenceSettings settings) => updater.Update("workTime.requiredPresence", settings);

    /// <summary>
    /// When unset, gives disabled with 8 hours, which ExpectedWorkHoursToSeconds turns into 28800
    /// seconds.
    /// </summary>
    public static ExpectedWorkHoursSettings GetWorkTimeExpectedWorkHours(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<ExpectedWorkHoursSettings?>("workTime.expectedWorkHours") ?? new ExpectedWorkHoursSettings(false, 8);

    public static void SetWorkTimeExpectedWorkHours(this IGlobalAppSettingsUpdater updater, ExpectedWorkHoursSettings settings) => updater.Update("workTime.expectedWorkHours", settings);

    /// <summary>
    /// No fallback: the result is null when the key is unset, so callers decide what a missing
    /// active-time setting means.
    /// </summary>
    public static ServerActiveTimeSettings? GetWorkTimeActiveTime(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ServerActiveTimeSettings?>("workTime.activeTime");

    /// <summary>
    /// Stages the whole record under one key, replacing source, tag type and tags together.
    /// </summary>
    public static void SetWorkTimeActiveTime(this IGlobalAppSettingsUpdater updater, ServerActiveTimeSettings settings) => updater.Update("workTime.activeTime", settings);

    /// <summary>
    /// The users' own work times, as a new list each time.
    /// </summary>
    public static List<CustomWorkTimeSettings> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<List<CustomWorkTimeSettings>?>("workTime.customWorkTime") ?? [];

    /// <summary>
    /// Replaces the whole list under one key; to change one user's entry, read the list, edit it
    /// and stage all of it.
    /// </summary>
    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTimeSettings> settings) => updater.Update("workTime.customWorkTime", settings);

    /// <summary>
    /// Users have their own work times only where the server is not shared by tenants.
    /// </summary>
    public static bool CanUpdateWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot) => !snapshot.Get<bool>("multitenancy.enabled");

    /// <summary>
    /// Converts hours to whole seconds, rounded to the nearest: 7.5 gives 27000; values too large
    /// for an int throw OverflowException.
    /// </summary>
    public static int ExpectedWorkHoursToSeconds(this double hours) => Convert.ToInt32(TimeSpan.FromHours(hours).TotalSeconds);
}
