/*
 * Serves the admin UI's general-settings endpoints under ui-api/generalSettings. Read endpoints
 * build view models from a global app-settings snapshot. Write endpoints check an operation
 * permission, obtain a settings updater, apply setters, commit, and dispose the updater in a
 * finally or using block. With multitenancy enabled, most writes use the current-scope updater,
 * otherwise the global-scope one; default role and password policy always use the global scope.
 * Work-time saves merge per-owner custom work-time entries, posted as JSON, into the list read
 * from the snapshot: matching owners are updated, new owners added, and owners absent from the
 * post removed.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;
using System.Globalization;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General
{
    [Route("ui-api/generalSettings")]
    public class GeneralSettingsController 
        : Controller
    {
        private readonly IUserDatabase _userDatabase;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly IMultitenancySettings _multitenancySettings;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IUserAccessor _userAccessor;
        private readonly LanguagesEnumerator _languagesEnumerator;
        private readonly GeneralSettingsControllerService _generalSettingsControllerService;

        /// <summary>
        /// All collaborators arrive through constructor injection; the controller keeps no other
        /// state, so each request works only from the snapshot or updater it obtains itself.
        /// </summary>
        public GeneralSettingsController(
            IUserDatabase userDatabase, 
            IAuthorizationTokenAccessor authorizationTokenAccessor, 
            IMultitenancySettings multitenancySettings, 
            GlobalAppSettings globalAppSettings, 
            IUserAccessor userAccessor, 
            LanguagesEnumerator languagesEnumerator, 
            GeneralSettingsControllerService generalSettingsControllerService)
        {
            _userDatabase = userDatabase;
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _multitenancySettings = multitenancySettings;
            _globalAppSettings = globalAppSettings;
            _userAccessor = userAccessor;
            _languagesEnumerator = languagesEnumerator;
            _generalSettingsControllerService = generalSettingsControllerService;
        }

        [Authorize]
        [HttpGet]
        [Route("getSettingsUIData")]
        public ServerSettingsViewModel GetSettingsUIData()
        {
            // The snapshot is a read-only view, so this endpoint only reports the effective server
            // URL and whether the updater will later accept a new one.
            IGlobalAppSettingsSnapshot settingsSnapshot = _globalAppSettings.GetSnapshot();
            ServerSettingsViewModel model = 
                new ServerSettingsViewModel
                {
                    ServerUrl = settingsSnapshot.GetActualServerUrl(),
                    IsServerUrlEditable = settingsSnapshot.CanUpdateServerUrl()
                };
            return model;
        }

        [Authorize]
        [HttpGet]
        [Route("getLanguages")]
        public LanguageModel[] GetLanguages()
        {
            return _languagesEnumerator.GetAllLanguages();
        }

        /// <summary>
        /// The result has three parts: the list of users whose work time can be edited, the
        /// active-time settings, and the current custom work-time entries.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("getWorkTime")]
        public async Task<WorkTimeSettingsViewModel> GetWorkTime(CancellationToken cancellationToken)
        {
            // If multitenancy is disabled, we want users with regular admin privileges be able to edit this page
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageWorkingTimeSettings);

            // The snapshot provides the active-time and custom work-time data used below; the user
            // list comes from elsewhere.
            IGlobalAppSettingsSnapshot settingsSnapshot = _globalAppSettings.GetSnapshot();
            ServerUser[] users;
            if (_multitenancySettings.Enabled)
            {
                // In multitenancy, we want to show and we want users to change work time only for global admin's work time
                users = [_userAccessor.User];
            }
            else
            {
                // Without multitenancy every user in the database is listed, and the list is then
                // sorted by display name.
                users = await _userDatabase.GetAllUsersAsync(cancellationToken);
            }

            // MustNotBeNull is given a descriptive name built from the snapshot variable and the
            // extension method, so a missing active-time setting is reported with that name rather
            // than failing silently.
            return new WorkTimeSettingsViewModel()
            {
                Settings = await _generalSettingsControllerService.CreateGeneralSettingsAsync(_userAccessor.User, cancellationToken),
                Users =
                    users
                    .Select(u => new WorkTimeUser(u))
                    .OrderBy(x => x.DisplayName)
                    .ToArray(),
                ActiveTimeSettings = new WortTimeActiveTimeSettings(settingsSnapshot.GetWorkTimeActiveTime().MustNotBeNull(nameof(settingsSnapshot) + "." + nameof(SharedGlobalAppSettingsExtensions.GetWorkTimeActiveTime) + "()")),
                CustomWorkTimeSettings = settingsSnapshot.GetWorkTimeCustomWorkTime().Select(s => new WorkTimeCustomWorkTimeSettings(s)).ToArray()
            };
        }

        [Authorize]
        [HttpGet]
        [Route("getTimeZones")]
        public async Task<TimeZoneViewModel[]> GetTimeZones(
            CancellationToken cancellationToken)
        {
            return await _generalSettingsControllerService.GetTimeZones(cancellationToken);
        }

        /// <summary>
        /// Every setting arrives as a separate query or form value. Enum-like values come in as
        /// ints or strings and are converted below.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("")]
        public async Task Post(string? serverUrl, string language, bool sendErrorReports, int firstDayOfWeek,
            bool hourFormat24, string dateFormat, string decimalSeparator, bool usersCanRenameTimeline, bool usersCanDeleteTimeline,
            bool useDecimalHourFormat, string csvDelimiter, string exportDateFormat, string? timeZone)
        {
            // If multitenancy is disabled, we want users with regular admin privileges be able to edit this page
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeServerGeneralOptions);

            // when multitenancy is enabled, we only need the updater on current scope -  which at this stage is also global scope
            // because we have done authorization before this call. In other words, it is global admin or has all permissions
            // which will make the current scope be global scope
            // when multitenancy is disabled, we need global scope updater
            IGlobalAppSettingsUpdater updater = _multitenancySettings.Enabled 
                ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None)
                : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            
            // The try/finally ensures the updater is disposed even when a setter or CommitAsync
            // throws. Only CommitAsync is called to persist the changes.
            try
            {
                // The URL is changed only when the updater allows it and a non-empty value was
                // sent, so an empty field keeps the stored URL. The device name is derived from
                // the same URL and upper-cased, so the two stay in step.
                if (updater.CanUpdateServerUrl() && !string.IsNullOrEmpty(serverUrl))
                {
                    updater.SetServerUrl(serverUrl);
                    updater.SetEnvironmentDeviceName(serverUrl.GetDeviceNameFromUrl().ToUpperInvariant());
                }
                updater.SetDisplayLanguage(language);
                updater.SetDisplayHourFormat(hourFormat24);
                updater.SetDisplayDateFormat(dateFormat);
                // The int is cast directly to DayOfWeek, where 0 is Sunday and 1 is Monday. No
                // range check is done here.
                updater.SetGeneralFirstDayOfWeek((DayOfWeek)firstDayOfWeek);
                updater.SetDisplayDecimalSeparator(decimalSeparator);
                updater.SetDisplayStatisticsTimeSpanFormat(useDecimalHourFormat);
                updater.SetExportCsvDelimiter(csvDelimiter);

                // An empty or null time zone is stored as null rather than as an empty string.
                updater.SetGeneralTimeZoneId(string.IsNullOrEmpty(timeZone) ? null : timeZone);

                // Parsing ignores case. A value that matches no ExportDateTimeFormat member skips
                // the setter, so the stored export format stays unchanged instead of failing the
                // request.
                if (Enum.TryParse(exportDateFormat, true, out ExportDateTimeFormat exportDateTimeFormat))
                {
                    updater.SetExportDateTimeFormat(exportDateTimeFormat);
                }

                await updater.CommitAsync(CancellationToken.None);
            }
            finally
            {
                updater?.Dispose();
            }
        }

        [Authorize]
        [HttpPost]
        [Route("postWorktime")]
        public async Task PostWorktime(
            sbyte shiftDayStart,
            bool requiredPresenceEnabled, string requiredPresenceFrom, string requiredPresenceTo,
            string expectedUserWorkHours, bool expectedUserWorkHoursEnabled,
            int activeTimeSource, int activeTagsType, string activeTags,
            string customWorktimeSettingsJson)
        {
            // If multitenancy is disabled, we want users with regular admin privileges be able to edit this page
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageWorkingTimeSettings);

            // The snapshot is read before the updater is opened. Current presence and hours values
            // come from it for disabled sections, and the custom work-time merge starts from its
            // list.
            IGlobalAppSettingsSnapshot settingsSnapshot = _globalAppSettings.GetSnapshot();
            // Tags are posted one per line. Each line becomes a tag-combination display key, and
            // blank results are dropped. If activeTags is null the whole chain yields null, which
            // the next check turns into an empty array.
            var activeTagsArray = activeTags?.SplitIntoLines().Select(TagUtil.GetTagCombinationDisplayKeyFromName)
                .Where(t => !string.IsNullOrWhiteSpace(t)).ToArray();
            
            if (activeTagsArray == null)
                activeTagsArray = Array.Empty<string>();

            // A null JSON string gives a null array. ModifyCustomWorkTimes treats that as removing
            // every existing custom entry.
            CustomWorkTimeSettingsDto[]? customWorktimeSettingsFromJson =
                customWorktimeSettingsJson != null
                    ? JsonConvert.DeserializeObject<CustomWorkTimeSettingsDto[]>(customWorktimeSettingsJson)
                    : null;
            
            var requiredPresenceCurrentSettings = settingsSnapshot.GetWorkTimeRequiredPresence();
            var expectedWorkHoursCurrentSettings = settingsSnapshot.GetWorkTimeExpectedWorkHours();

            // The merge runs before the updater is obtained. Bad JSON times can therefore fail the
            // request before any settings are touched.
            var customWorkTimeSettingToSave = ModifyCustomWorkTimes(customWorktimeSettingsFromJson, settingsSnapshot);

            // when multitenancy is enabled, we only need the updater on current scope -  which at this stage is also global scope
            // because we have done authorization before this call. In other words, it is global admin or has all permissions
            // which will make the current scope be global scope
            // when multitenancy is disabled, we need global scope updater
            IGlobalAppSettingsUpdater updater = _multitenancySettings.Enabled
                ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None).ConfigureAwait(false)
                : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);

            try
            {
                // shiftDayStart is an sbyte, so values outside -128..127 fail model binding before
                // this point.
                updater.SetDayStartShift(new DayStartShift(shiftDayStart));

                // When required presence is disabled, the posted times are ignored and the current
                // start and end are kept. A later re-enable then shows the previous range. When
                // enabled, both strings are parsed with the invariant culture.
                updater.SetWorkTimeRequiredPresence(new RequiredPresenceSettings(requiredPresenceEnabled,
                    requiredPresenceEnabled ? TimeOnlySeconds.Parse(requiredPresenceFrom, CultureInfo.InvariantCulture) : requiredPresenceCurrentSettings.StartTimeOfDay, requiredPresenceEnabled ? TimeOnlySeconds.Parse(requiredPresenceTo, CultureInfo.InvariantCulture) : requiredPresenceCurrentSettings.EndTimeOfDay));

                // Hours parse with NumberStyles.Float and the invariant culture. "7.5" gives 7.5,
                // while "7,5" throws because thousands separators are not allowed in this style.
                // When disabled, the current hours value is kept.
                updater.SetWorkTimeExpectedWorkHours(new ExpectedWorkHoursSettings(expectedUserWorkHoursEnabled,
                    expectedUserWorkHoursEnabled ? double.Parse(expectedUserWorkHours, NumberStyles.Float, CultureInfo.InvariantCulture) : expectedWorkHoursCurrentSettings.Hours));

                // An empty tag list is stored as null. Otherwise only combinations whose every
                // single tag passes IsValidTag are kept. If none pass, an empty array is stored
                // rather than null.
                updater.SetWorkTimeActiveTime(new ServerActiveTimeSettings((ActiveTimeSource)activeTimeSource, (ActiveTagsType)activeTagsType, activeTagsArray.Any() ?
                    activeTagsArray.Where(tc => tc.GetAllSingleTagsInSingleCasingFromTagCombination().All(TagUtil.IsValidTag)).ToArray()
                    : null));

                updater.SetWorkTimeCustomWorkTime(customWorkTimeSettingToSave);
                await updater.CommitAsync(CancellationToken.None);
            }
            finally
            {
                updater?.Dispose();
            }
        }

        [Authorize]
        [HttpPost]
        [Route("saveCustomWorkTimeSettings")]
        public async Task SaveCustomWorkTimeSettings(string customWorkTimeSettingsJson)
        {
            // If multitenancy is disabled, we want users with regular admin privileges be able to edit this page
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageWorkingTimeSettings);

            IGlobalAppSettingsSnapshot settingsSnapshot = _globalAppSettings.GetSnapshot();
            
            // Same merge as PostWorktime, without the other work-time fields. A null or empty JSON
            // array clears every custom entry.
            CustomWorkTimeSettingsDto[]? customWorkTimeSettingsFromJon =
                customWorkTimeSettingsJson != null
                    ? JsonConvert.DeserializeObject<CustomWorkTimeSettingsDto[]>(customWorkTimeSettingsJson)
                    : null;
            
            List<CustomWorkTimeSettings> customWorkTimeSettingsToSave
                = ModifyCustomWorkTimes(customWorkTimeSettingsFromJon, settingsSnapshot);
            
            // when multitenancy is enabled, we only need the updater on current scope -  which at this stage is also global scope
            // because we have done authorization before this call. In other words, it is global admin or has all permissions
            // which will make the current scope be global scope
            // when multitenancy is disabled, we need global scope updater
            IGlobalAppSettingsUpdater updater = _multitenancySettings.Enabled
                ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None).ConfigureAwait(false)
                : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);

            try
            {
                updater.SetWorkTimeCustomWorkTime(customWorkTimeSettingsToSave);

                await updater.CommitAsync(CancellationToken.None);
            }
            finally
            {
                updater?.Dispose();
            }
        }

        [Authorize]
        [HttpPost]
        [Route("saveDefaultRole")]
        public async Task SaveDefaultRole(int roleId)
        {
            // Role changes need server-permission rights and always write to the global scope,
            // whatever the multitenancy mode.
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeServerPermissions);

            // An id that matches no ServerRole makes the call return without saving anything. The
            // caller still gets a normal completion.
            if (!ServerRole.All.Any(x => x.ServerRoleId == roleId))
                return;

            using (var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
            {
                updater.SetPermissionsDefaultServerRoleId(roleId);
                await updater.CommitAsync(CancellationToken.None);
            }
        }

        [Authorize]
        [HttpGet]
        [Route("getPasswordPolicy")]
        public PasswordPolicyViewModel GetPasswordPolicy()
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeServerPermissions);

            return PasswordPolicyViewModel.CreateFromSettings(_globalAppSettings.GetSnapshot());
        }

        [Authorize]
        [HttpPost]
        [Route("savePasswordPolicy")]
        public async Task SavePasswordPolicy(int minPasswordLength, int minPasswordCharacterGroups)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ChangeServerPermissions);

            // Length must be 6 to 99 inclusive and groups at most 4. For example, 5 or 100 for
            // length, or 5 for groups, returns without saving, and nothing signals the rejection.
            if (minPasswordLength < 6 || minPasswordLength > 99 || minPasswordCharacterGroups > 4)
                return;

            using (var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
            {
                updater.SetPasswordPolicyMinLength(minPasswordLength);
                updater.SetPasswordPolicyMinCharacterGroups(minPasswordCharacterGroups);
                await updater.CommitAsync(CancellationToken.None);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("setNoDataModalClosed")]
        public async Task SetNoDataModalClosed()
        {
            // No operation check is made here beyond [Authorize]. The current-scope updater is
            // used whether or not multitenancy is enabled.
            using (IGlobalAppSettingsUpdater updater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None))
            {
                updater.SetNoDataModalClosed();
                await updater.CommitAsync(CancellationToken.None);
            }
        }

        /// <summary>
        /// Merges posted entries into the snapshot's list. For example, with stored owners 3 and 5
        /// and posted owners 5 and 7: 5 is updated in place, 7 is appended, and 3 is removed,
        /// giving owners 5 and 7.
        /// </summary>
        private List<CustomWorkTimeSettings> ModifyCustomWorkTimes(CustomWorkTimeSettingsDto[]? userWorkTimeSettings, IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            // This list is both edited in place by SetCustomWorkTime and returned, so the result
            // starts from the stored entries.
            List<CustomWorkTimeSettings> customWorkTimeSettingsToUpdate = settingsSnapshot.GetWorkTimeCustomWorkTime();

            if (userWorkTimeSettings != null && userWorkTimeSettings.Length > 0)
            {
                userWorkTimeSettings.Each(ws =>
                {
                    var ownerId = ws.OwnerId;
                    var typePresence = ws.RequiredPresenceType;
                    // TimeOnly.FromTimeSpan rejects negative spans and spans of a full day or
                    // more. A "24:00" style value therefore throws here before the updater is
                    // opened.
                    var from = ws.RequiredPresenceFrom != null
                        ? (TimeOnlySeconds)TimeOnly.FromTimeSpan((TimeSpan)ws.RequiredPresenceFrom)
                        : (TimeOnlySeconds?)null;
                    var to = ws.RequiredPresenceTo != null
                        ? (TimeOnlySeconds)TimeOnly.FromTimeSpan((TimeSpan)ws.RequiredPresenceTo)
                        : (TimeOnlySeconds?)null;

                    SetCustomWorkTime(ownerId, typePresence, from, to, ws.ExpectedUserWorkHours,
                        ws.ExpectedUserWorkHoursType, customWorkTimeSettingsToUpdate);
                });
            }

            // Deletion covers every stored owner missing from the post. A null array and an empty
            // array both match every entry, so both clear the list.
            var customWorkTimeSettingsToDelete = customWorkTimeSettingsToUpdate
                .Where(x => userWorkTimeSettings == null || !userWorkTimeSettings.Select(ws => ws.OwnerId).Contains(x.OwnerId))
                .ToArray();
            // The entries collected above are removed through RemoveRange, after all posted owners
            // have been added or updated.
            customWorkTimeSettingsToUpdate.RemoveRange(customWorkTimeSettingsToDelete);
            
            return customWorkTimeSettingsToUpdate;
        }

        /// <summary>
        /// Updates the entry for ownerId, or creates and appends one. Each setting type decides one
        /// section: Inherit clears it to null, Custom enables it with the posted value, and any
        /// other type stores it disabled with a null value.
        /// </summary>
        private void SetCustomWorkTime(
            int ownerId,
            CustomWorkTimeSetingsType requiredPresenceType,
            TimeOnlySeconds? requiredPresenceFrom,
            TimeOnlySeconds? requiredPresenceTo,
            double? expectedUserWorkHours,
            CustomWorkTimeSetingsType expectedUserWorkHoursType,
            List<CustomWorkTimeSettings> customWorkTimeSettings)
        {
            // SingleOrDefault throws if the list already holds two entries for the same owner. If
            // the post repeats an owner, the second occurrence finds the entry added by the first
            // and overwrites it.
            CustomWorkTimeSettings customWorkTimeSetting = customWorkTimeSettings.SingleOrDefault(x => x.OwnerId == ownerId) ?? new CustomWorkTimeSettings();

            if (expectedUserWorkHoursType != CustomWorkTimeSetingsType.Inherit)
            {
                // The hours value is kept only for Custom. Any other non-Inherit type stores a
                // disabled setting with null hours.
                customWorkTimeSetting.ExpectedWorkHours = new NullableExpectedWorkHoursSettings(expectedUserWorkHoursType == CustomWorkTimeSetingsType.Custom,
                    expectedUserWorkHoursType == CustomWorkTimeSetingsType.Custom ? expectedUserWorkHours : null);
            }
            else
            {
                customWorkTimeSetting.ExpectedWorkHours = null;
            }

            if (requiredPresenceType != CustomWorkTimeSetingsType.Inherit)
            {
                // Both times are kept only for Custom, matching the hours handling above.
                customWorkTimeSetting.RequiredPresence = new NullableRequiredPresenceSettings(requiredPresenceType == CustomWorkTimeSetingsType.Custom,
                    requiredPresenceType == CustomWorkTimeSetingsType.Custom ? requiredPresenceFrom : null,
                    requiredPresenceType == CustomWorkTimeSetingsType.Custom ? requiredPresenceTo : null);
            }
            else
            {
                customWorkTimeSetting.RequiredPresence = null;
            }

            // An entry whose OwnerId is not positive was not found in the list. It gets the owner
            // id and is appended, so later lookups for that owner find it.
            if (customWorkTimeSetting.OwnerId <= 0)
            {
                customWorkTimeSetting.OwnerId = ownerId;

                customWorkTimeSettings.Add(customWorkTimeSetting);
            }
        }
    }
}
