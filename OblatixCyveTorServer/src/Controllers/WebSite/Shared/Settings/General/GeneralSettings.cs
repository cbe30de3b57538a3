/*
 * Flattens one snapshot of global app settings into a single object for the web client, along with
 * facts about the user and their timelines. The constructor takes the snapshot once at its start
 * and reads every settings value from it. Some values are converted on the way: enum settings
 * become booleans or a nullable boolean, and presence times become time spans and seconds adjusted
 * by the day start shift. Day view settings that are missing get defaults. Properties with setters
 * can still be changed after construction; the rest are fixed.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using Oblatix.CyveTor.Shared.UserSettings.Extensions.Theme;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.UserSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;
public class GeneralSettings
{
    public Oblatix.CyveTor.Shared.Time.DayStartShift ShiftDayStart { get; }
    public DayOfWeek FirstDayOfWeek { get; }
    public bool HourFormat24 { get; }
    public string DecimalSeparator { get; }
    public string DateFormat { get; }
    public bool UseDecimalHourFormat { get; }
    public bool ExpectedUserWorkHoursEnabled { get; }        
    public double ExpectedUserWorkHours { get; }
    public bool RequiredPresenceEnabled { get; }
    public TimeSpan RequiredPresenceFrom { get; }
    public TimeSpan RequiredPresenceTo { get; }
    public int RequiredPresenceFromInSeconds { get; }
    public int RequiredPresenceToInSeconds { get; }
    public GeneralScreenshotsSettings Screenshots { get; }
    public bool IsOwnTrackerConnected { get; }
    public bool IsOwnTagsTimeline { get; }
    public bool IsAnyDataToShow { get; }
    public bool MultitenancyEnabled { get; }
    public string AuthenticationType { get; }
    public string ChangeEmailUrl { get; }
    public string ChangePasswordUrl { get; }
    public string? Language { get; set; }
    public string UserDisplayName { get; }
    public string Username { get; }
    public int UserId { get; }
    public string? CsvDelimiter { get; set; }
    public string? ExportDateFormat { get; set; }
    /// <summary>
    /// Null means the stored theme is Automatic.
    /// </summary>
    public bool? DarkTheme { get; set; }
    public bool NoDataModalClosed { get; set; }
    public DayViewSettings? DayViewSettings { get; set; }
    public bool IsLicense { get; }
    public bool IsLeaveApprovalRequired { get; set; }
    public string? TimeZone { get; set; }
    public bool AnnualLeaveAllowanceEnabled { get; set; }
    public string[] Features { get; set; }
    public bool IsLeftMenuCollapsed { get; set; }

    /// <summary>
    /// Callers supply the timeline-derived flags, the user and the enabled feature names, which the
    /// settings snapshot does not hold.
    /// </summary>
    public GeneralSettings(GlobalAppSettings globalAppSettings, bool isOwnTrackerConnected, bool isOwnTagsTimeline,
        bool isAnyDataToShow, ServerUser user,
        string[] features, IMultitenancySettings multitenancySettings)
    {
        var dynamicGlobalAppSettings = globalAppSettings.GetSnapshot();
        var workTimeSettings = dynamicGlobalAppSettings.GetWorkTimeRequiredPresence();
        var expectedWorkHoursSettings = dynamicGlobalAppSettings.GetWorkTimeExpectedWorkHours();
        var currentDayStartShift = dynamicGlobalAppSettings.GetDayStartShift();
        this.ShiftDayStart = currentDayStartShift;

        this.FirstDayOfWeek = dynamicGlobalAppSettings.GetGeneralFirstDayOfWeek();
        // True only for Format24; any other hour format yields false.
        this.HourFormat24 = dynamicGlobalAppSettings.GetDisplayHourFormat() == DisplayHourFormat.Format24;
        this.DecimalSeparator = dynamicGlobalAppSettings.GetDisplayDecimalSeparator();
        this.DateFormat = dynamicGlobalAppSettings.GetDisplayDateFormat();
        // True only when statistics time spans are set to the Decimal format.
        this.UseDecimalHourFormat = dynamicGlobalAppSettings.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Decimal;
            
        this.ExpectedUserWorkHoursEnabled = expectedWorkHoursSettings.Enabled;
        this.ExpectedUserWorkHours = expectedWorkHoursSettings.Hours;

        this.RequiredPresenceEnabled = workTimeSettings.Enabled;
        this.RequiredPresenceFrom = workTimeSettings.StartTimeOfDay.ToTimeSpan();
        this.RequiredPresenceTo = workTimeSettings.EndTimeOfDay.ToTimeSpan();

        // The seconds values come from the time spans and the day start shift read above, with
        // separate helpers for the start and the end of the presence window.
        this.RequiredPresenceFromInSeconds =
            this.RequiredPresenceFrom.StartTimeSpanToSecondsWithDayStartShift(currentDayStartShift);
        this.RequiredPresenceToInSeconds =
            this.RequiredPresenceTo.EndTimeSpanToSecondsWithDayStartShift(currentDayStartShift);

        this.IsOwnTrackerConnected = isOwnTrackerConnected;
        this.IsOwnTagsTimeline = isOwnTagsTimeline;
        this.IsAnyDataToShow = isAnyDataToShow;
        this.NoDataModalClosed = dynamicGlobalAppSettings.GetNoDataModalClosed();

        this.MultitenancyEnabled = multitenancySettings.Enabled;

        // Only the screenshots Enabled flag is carried over.
        this.Screenshots = new(dynamicGlobalAppSettings.GetScreenshotsSettings().Enabled);

        this.AuthenticationType = dynamicGlobalAppSettings.AuthenticationType();
            
        this.UserDisplayName = user.DisplayName;
        this.Username = user.Username;
        this.UserId = user.UserId;

        // A null anywhere along the chain of deserialized client settings, licensing section or
        // license yields false.
        this.IsLicense = dynamicGlobalAppSettings.GetClientSettings().DeserializeGlobal()?.Licensing?.License != null;
        this.Language = dynamicGlobalAppSettings.GetDisplayLanguage();
            
        this.CsvDelimiter = dynamicGlobalAppSettings.GetExportCsvDelimiter();
        // The export date time format is kept as its ToString text.
        this.ExportDateFormat = dynamicGlobalAppSettings.GetExportDateTimeFormat().ToString();
        // Automatic maps to null, Dark to true and every other theme to false.
        this.DarkTheme = dynamicGlobalAppSettings.GetDisplayTheme() != Themes.Automatic
            ? dynamicGlobalAppSettings.GetDisplayTheme() == Themes.Dark
            : null;
        
        // When no day view settings are stored, a default with the Untagged selection type and a
        // one-minute time snap is used instead.
        this.DayViewSettings = dynamicGlobalAppSettings.GetDayViewSettings() ?? new DayViewSettings()
        {
            TimelineSelectionType = TimelineSelectionType.Untagged,
            TimeSnapInMinutes = 1
        };
        this.IsLeaveApprovalRequired = dynamicGlobalAppSettings.GetLeaveApprovalRequired();

        this.TimeZone = dynamicGlobalAppSettings.GetGeneralTimeZoneId();
        this.IsLeftMenuCollapsed = dynamicGlobalAppSettings.GetIsLeftMenuCollapsed();

        this.AnnualLeaveAllowanceEnabled = dynamicGlobalAppSettings.GetAnnualLeaveAllowanceEnabled();
        // The feature list is kept exactly as passed; the caller decides which names it holds.
        this.Features = features;
    }    
}
