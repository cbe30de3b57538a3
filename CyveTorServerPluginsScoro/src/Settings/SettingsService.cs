/*
 * Builds and processes the Scoro connection forms: the server configuration (API key, company
 * account, subdomain), each user's Scoro login, and the plugin settings. It also removes Scoro
 * data on disconnect or full removal. Each Get method reads the current settings snapshot to fill
 * a form, and the matching Save method writes the submitted values back through a settings
 * updater. An updater is always committed before the follow-up work, then disposed in a finally
 * block. Settings scope follows one rule: with multitenancy enabled it uses the default updater,
 * otherwise the global scope. Saving settings can clear sync history, reschedule syncing and start
 * a background rebuild of stored tag combinations.
 */
using System.Web;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;
using CyveTor.Server.Plugins.Scoro.DataAccess;
using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using CyveTor.Server.Plugins.Scoro.Reporting.Database;
using CyveTor.Server.Plugins.Scoro.Sync;
using CyveTor.Server.Plugins.Scoro.Sync.SyncedTimeEntries;
using Microsoft.Extensions.Logging;

namespace CyveTor.Server.Plugins.Scoro.Settings;

public class SettingsService
{
    /// <summary>
    /// Field ids shared by the settings form and the saved settings form, so the submitted values
    /// line up with the fields that produced them.
    /// </summary>
    public static readonly string SettingsSyncToScoroId = "syncToScoro";
    public static readonly string SettingsCheckboxFormId = "showResolved";
    public static readonly string SettingsCheckboxOptionFormId = "resolvedWithinDays";
    public static readonly string SettingsAssignedFormId = "assigned";
    public static readonly string SettingsStartingTagsFormId = "startingTags";
    /// <summary>
    /// Used as a translation key for the first part of the configuration and settings form titles.
    /// </summary>
    public static readonly string SourceName = "CyveTor/Scoro";
    public static readonly string ConfigurationHelpLink = "https://docs.timetracker.example/docs/server/administration/configuration/scoro";
    /// <summary>
    /// Fallback day count, used both when the settings form has no stored value and when a save has
    /// resolved tasks shown but no day count.
    /// </summary>
    private const int DefaultResoledDays = 30;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly TranslationCache _translationCache;
    private readonly ISecretEncryption _encryption;
    private readonly ConnectionUrls _connectionUrls;
    private readonly DataProvider _dataProvider;
    private readonly SyncScheduler _syncScheduler;
    private readonly IUserDatabase _userDatabase;
    private readonly ScoroSyncReportDatabase _syncReportDatabase;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly ILogger<SettingsService> _logger;
    private readonly LongRunningTaskRunner _longRunningTaskRunner;
    private readonly IUserAccessor _userAccessor;
    private readonly ScoroTagCombinationsUpdater _tagCombinationsUpdater;
    private readonly TagCombinationsCache _tagCombinationsCache;
    private readonly StartingTagsValidator _startingTagsValidator;
    private readonly ScoroSyncedTimeEntriesDatabase _syncedTimeEntriesDatabase;

    public SettingsService(GlobalAppSettings globalAppSettings, TranslationCache translationCache, ISecretEncryption encryption, ConnectionUrls connectionUrls, DataProvider dataProvider, SyncScheduler syncScheduler, IUserDatabase userDatabase, ScoroSyncReportDatabase syncReportDatabase, IMultitenancySettings multitenancySettings, ILogger<SettingsService> logger, LongRunningTaskRunner longRunningTaskRunner, IUserAccessor userAccessor, ScoroTagCombinationsUpdater tagCombinationsUpdater, TagCombinationsCache tagCombinationsCache, StartingTagsValidator startingTagsValidator, ScoroSyncedTimeEntriesDatabase syncedTimeEntriesDatabase)
    {
        _globalAppSettings = globalAppSettings;
        _translationCache = translationCache;
        _encryption = encryption;
        _connectionUrls = connectionUrls;
        _dataProvider = dataProvider;
        _syncScheduler = syncScheduler;
        _userDatabase = userDatabase;
        _syncReportDatabase = syncReportDatabase;
        _multitenancySettings = multitenancySettings;
        _logger = logger;
        _longRunningTaskRunner = longRunningTaskRunner;
        _userAccessor = userAccessor;
        _tagCombinationsUpdater = tagCombinationsUpdater;
        _tagCombinationsCache = tagCombinationsCache;
        _startingTagsValidator = startingTagsValidator;
        _syncedTimeEntriesDatabase = syncedTimeEntriesDatabase;
    }
    
    /// <summary>
    /// Fills the configuration form from the decrypted Scoro configuration; when nothing is stored
    /// yet, configuration is null and every field starts empty. Test and save both submit to plugin
    /// API actions, while cancel goes back to the connections configuration page.
    /// </summary>
    public async Task<ConnectionForm> GetConfigurationFormAsync()
    {
        var translation = await _translationCache.GetTranslationAsync().ConfigureAwait(false);
        var configuration = _globalAppSettings.GetSnapshot().GetScoroConfiguration(_encryption);

        return new ConnectionForm(
                $"{translation.Mapper.GetValueOrDefault(SourceName)} - {translation.Mapper.GetValueOrDefault("configuration")} ",
                ConfigurationHelpLink,
                new ConnectionField[]
                    {
                        new ConnectionInputField("apiKey", ConnectionInputField.TypeString, translation.Mapper["scoro.apiKey"], value: configuration?.ApiKey),
                        new ConnectionInputField("CompanyAccountId", ConnectionInputField.TypeString, translation.Mapper["scoro.companyAccountId"], value: configuration?.CompanyAccountId),
                        new ConnectionInputField("SubDomain", ConnectionInputField.TypeString, translation.Mapper["scoro.companyBaseUrlSubdomain"], value: configuration?.SubDomain)
                    },
                new[]
                    {
                        new ConnectionAction(translation.Mapper["scoro.testConfiguration"], _connectionUrls.ApiAction("testconnection"), ConnectionActionType.Submit),
                        new ConnectionAction(translation.Mapper["save"], _connectionUrls.ApiAction("configure"), ConnectionActionType.Submit),
                        new ConnectionAction(translation.Mapper["cancel"], ConnectionUrls.ConnectionsConfiguration)
                    },
                ScoroPlugin.IconName);
    }

    public async Task<ConnectionForm> GetUserSettingsFormAsync(CancellationToken cancellationToken)
    {
        // Reads the current scope's Scoro user data, decrypted with the same encryption service
        // that stored it.
        var user = _globalAppSettings.GetSnapshot().GetScoroUserData(_encryption);
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        return new ConnectionForm(
                translation.Mapper["scoro.settings"],
                null,
                new ConnectionField[]
                    {
                        new ConnectionInputField("username", ConnectionInputField.TypeString, translation.Mapper["scoro.username"], value: user?.Username),
                        new ConnectionInputField("password", ConnectionInputField.TypePassword, translation.Mapper["password"], value: user?.UserToken != null ? "xxxxxxxxxxx" : null)
                    },
                new[]
                    {
                        new ConnectionAction(translation.Mapper["save"], _connectionUrls.ApiAction("userSettings"), ConnectionActionType.Submit),
                        new ConnectionAction(translation.Mapper["cancel"], ConnectionUrls.MyConnections)
                    },
                ScoroPlugin.IconName);
    }

    /// <summary>
    /// Returns object because the result is either the settings form or a redirect action to the
    /// connections configuration page. The redirect is used when no API key is configured yet, or
    /// when building the form throws.
    /// </summary>
    public async Task<object> GetSettingsFormAsync(CancellationToken cancellationToken)
    {
        var snapshot = _globalAppSettings.GetSnapshot();
        var settings = snapshot.GetScoroSettings();

        var configuration = snapshot.GetScoroConfiguration(_encryption);

        try
        {
            // Settings cannot be edited before a configuration with an API key has been saved, so
            // the user is sent back to configuration.
            if (configuration?.ApiKey == null)
            {
                return new ConnectionAction("null api key", ConnectionUrls.ConnectionsConfiguration);
            }

            var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

            return new ConnectionForm(
                $"{translation.Mapper.GetValueOrDefault(SourceName)} - {translation.Mapper.GetValueOrDefault("settings")} ",
                null,
                new ConnectionField[]
                {
                    new ConnectionRadio(SettingsCheckboxFormId,
                        translation.Mapper["scoro.completedTasksWithinDays"],
                        options:
                        new[]
                        {
                            new ConnectionOption(translation.Mapper["yes"], true),
                            new ConnectionOption(translation.Mapper["no"], false)
                        }, value: settings?.ShowResolved ?? false),
                    new ConnectionInputField(SettingsCheckboxOptionFormId, ConnectionInputField.TypeNumber, translation.Mapper["scoro.completedWithinDays"], SettingsCheckboxFormId, true, settings?.ResolvedWithinDays?.ToString() ?? DefaultResoledDays.ToString()),
                    new ConnectionRadio(SettingsAssignedFormId,
                        translation.Mapper["scoro.showTasks"],
                        options:
                        new[]
                        {
                            new ConnectionOption(translation.Mapper["scoro.all"], false),
                            new ConnectionOption(translation.Mapper.GetValueOrDefault(_multitenancySettings.Enabled ? "scoro.assignedToMe" : "scoro.assignedToUser"), true)
                        }, value: settings?.AssignedOnly ?? true),
                    new ConnectionRadio(SettingsSyncToScoroId,
                        translation.Mapper["scoro.syncToScoro"],
                        options:
                        new[]
                        {
                            new ConnectionOption(translation.Mapper["yes"], true),
                            new ConnectionOption(translation.Mapper["no"], false)
                        }, value: settings?.SyncToScoro ?? false),
                    new ConnectionInputField(SettingsStartingTagsFormId, ConnectionInputField.TypeString, translation.Mapper["scoro.startingTags"], value: settings?.StartingTags == null ? null : string.Join(", ", settings.StartingTags))
                },
                new[]
                {
                    new ConnectionAction(translation.Mapper["save"], _connectionUrls.ApiAction("settings"), ConnectionActionType.Submit),
                    new ConnectionAction(translation.Mapper["cancel"], _multitenancySettings.Enabled ? ConnectionUrls.MyConnections : ConnectionUrls.ConnectionsConfiguration)
                },
                ScoroPlugin.IconName);
        }
        catch (Exception exception)
        {
            // Any failure while building the form is logged rather than rethrown; the method then
            // falls through to the same redirect used for a missing API key.
            _logger.LogError(exception, "Error when getting settings");
        }

        return new ConnectionAction("null api key", ConnectionUrls.ConnectionsConfiguration);
    }

    public async Task<ConnectionAction> SaveConfigurationFormAsync(ConfigurationForm form)
    {
        // Settings are read before the commit, so the check at the end reflects whether settings
        // existed before this save.
        var setting = _globalAppSettings.GetSnapshot().GetScoroSettings();
        var updater = _multitenancySettings.Enabled ? await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false) : await _globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);
        try
        {
            updater.SetScoroConfiguration(Configuration.FromForm(form), _encryption);

            await updater.CommitAsync().ConfigureAwait(false);

            if (setting == null)
            {
                // On the first save, when no settings exist yet, the user is led on to the next
                // setup form: user settings in multitenant mode, plugin settings otherwise. Later
                // saves go back to the connections configuration page.
                return new ConnectionAction("from save",  _multitenancySettings.Enabled ? _connectionUrls.MyConnectionsForm("userSettings") : _connectionUrls.ConnectionsConfigurationForm("settings"));
            }

            return new ConnectionAction("from save", ConnectionUrls.ConnectionsConfiguration);
        }
        finally
        {
            updater.Dispose();
        }
    }

    public async Task<ConnectionAction> SaveUserSettingsFormAsync(UserSettingsForm form, CancellationToken cancellationToken)
    {
        var snapshot = _globalAppSettings.GetSnapshot();
        var userData = snapshot.GetScoroUserData(_encryption);
        // An unchanged form returns without contacting Scoro: the password still equals the fixed
        // string shown for a stored token and the username matches the stored one.
        if (form.Password == "xxxxxxxxxxx")
        {
            if (form.Username == userData?.Username)
            {
                return new ConnectionAction("save settings", ConnectionUrls.MyConnections);
            }
        }

        // The Scoro user id and the token are taken from the authentication result. A missing
        // result or missing settings stops the save with an exception, and nothing is stored.
        var userToken = await _dataProvider .AuthenticateAsync(form.Username, form.Password, cancellationToken).ConfigureAwait(false);

        if (userToken?.Settings == null)
        {
            throw new InvalidOperationException("Did not get user data from Scoro");
        }

        // Only applies when multitenancy is off. The check prevents two local users from linking
        // the same Scoro account.
        var alreadyExists = await CheckIfScoroUserAlreadyExistsAsync(userToken.Settings.UserId, CancellationToken.None).ConfigureAwait(false);

        if (alreadyExists)
        {
            var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
            // The error text is URL-encoded into a message URL and returned as an error action, so
            // nothing is saved.
            var url = _connectionUrls.Message(CreateErrorMessage(translation, "Scoro user with same user Id already connected"));
            return new ConnectionAction("Error", url, actionType: ConnectionActionType.Error);
        }

        var updater = await _globalAppSettings.GetUpdaterAsync();
        try
        {
            // Stores the login name, the Scoro user id and the token, encrypted, in the current
            // user's scope.
            updater.SetScoroUserData(new ScoroUser(form.Username, userToken.Settings.UserId, userToken.Token), _encryption);

            await updater.CommitAsync().ConfigureAwait(false);
        
            // Nested conditional: in multitenant mode, when no settings exist yet, the user goes
            // on to the settings form; every other case returns to My Connections.
            var url = _multitenancySettings.Enabled ? snapshot.GetScoroSettings() == null ? _connectionUrls.MyConnectionsForm("settings") : ConnectionUrls.MyConnections : ConnectionUrls.MyConnections;
            return new ConnectionAction("save settings", url);
        }
        finally
        {
            updater.Dispose();
        }
    }

    public async Task<ConnectionAction> SaveSettingsFormAsync(SettingsForm form)
    {
        var translation = await _translationCache.GetTranslationAsync().ConfigureAwait(false);
        // Starting tags are validated first. An invalid list returns an action carrying a
        // translated error on the starting tags field, and no settings are written.
        var startingTags = PluginStartingTagsHelper.SplitStringOrNull(form.StartingTags);
        if (!_startingTagsValidator.Validate(ScoroPlugin.Id, startingTags, out var error))
        {
            return new ConnectionAction(
                "settings error",
                actionType: null,
                formErrors: [new ConnectionFormError(SettingsStartingTagsFormId, translation.Mapper[error])]);
        }

        var snapshot = _globalAppSettings.GetSnapshot();
        // These are the settings from before this save; both sync-toggle checks below compare them
        // with the submitted form.
        var settings = snapshot.GetScoroSettings();

        var updater = _multitenancySettings.Enabled ? await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false) : await _globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);
        try
        {
            // When ShowResolved is off, the day count is stored as null. When it is on, the value
            // is clamped to 1..365, and null becomes DefaultResoledDays. For example, 400 becomes
            // 365, 0 becomes 1, and null fails both comparisons and falls through to 30.
            updater.SetScoroSettings(new ScoroSettings(PluginStartingTagsHelper.SplitString(form.StartingTags), form.ShowResolved, form.ShowResolved ? form.ResolvedWithinDays > 365 ? 365 : form.ResolvedWithinDays < 1 ? 1 : form.ResolvedWithinDays ?? DefaultResoledDays : null, form.Assigned, form.SyncToScoro));
            // Turning sync off clears the sync start date. Turning it on from off, or from no
            // settings, sets the date to today. Leaving sync on keeps the existing start date.
            if ((settings?.SyncToScoro ?? false) && !form.SyncToScoro)
            {
                updater.SetScoroSyncStartDate(null);
            }
            else
            {
                if (settings == null || !settings.SyncToScoro)
                {
                    if (form.SyncToScoro)
                    {
                        updater.SetScoroSyncStartDate(Clock.Today());
                    }
                }
            }

            await updater.CommitAsync().ConfigureAwait(false);
        }
        finally
        {
            updater.Dispose();
        }
        

        // This runs only after the commit succeeded. When sync was switched off, the sync reports
        // and the tenant's synced time entry records are deleted too.
        if ((settings?.SyncToScoro ?? false) && !form.SyncToScoro)
        {
            await _syncReportDatabase.DeleteAllAsync().ConfigureAwait(false);
            await _syncedTimeEntriesDatabase.DeleteAllForTenantAsync().ConfigureAwait(false);
        }

        // Every successful save reschedules syncing and starts a background rebuild of the stored
        // tag combinations.
        _syncScheduler.Schedule();
        StartAndForget();

        return new ConnectionAction("save settings", _multitenancySettings.Enabled ? ConnectionUrls.MyConnections : ConnectionUrls.ConnectionsConfiguration);
    }

    /// <summary>
    /// Per-user Scoro logins are removed first, then the configuration, sync data and tag
    /// combinations.
    /// </summary>
    public async Task<ConnectionAction> RemovePluginConfigurationAndAllDataAsync(CancellationToken cancellationToken)
    {
        await RemovePluginUsersDataAsync(cancellationToken).ConfigureAwait(false);
        await RemoveConfigurationAsync().ConfigureAwait(false);
        return new ConnectionAction("remove all", actionType: ConnectionActionType.RemoveAllPluginData);
    }

    /// <summary>
    /// Deletes Scoro data in the current user's default scope. Sync reports and synced entries are
    /// cleared only in multitenant mode, but the current user's tag combinations are always
    /// removed.
    /// </summary>
    public async Task<ConnectionAction> DisconnectUserAsync()
    {
        var updater = await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
        try
        {
            updater.DeleteScoro();
            await updater.CommitAsync().ConfigureAwait(false);
            if (_multitenancySettings.Enabled)
            {
                await _syncReportDatabase.DeleteAllAsync().ConfigureAwait(false);
                await _syncedTimeEntriesDatabase.DeleteAllForTenantAsync().ConfigureAwait(false);
            }

            await _tagCombinationsCache.DeleteFromCacheAndDatabaseAsync(_userAccessor.User.UserId).ConfigureAwait(false);
            return new ConnectionAction("disconnected", actionType: ConnectionActionType.RemoveAllPluginData);
        }
        finally
        {
            updater.Dispose();
        }
    }

    private async Task RemoveConfigurationAsync()
    {
        var updater = _multitenancySettings.Enabled ? await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false) : await _globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);
        try
        {
            updater.DeleteScoro();
            await updater.CommitAsync().ConfigureAwait(false);
            await _syncReportDatabase.DeleteAllAsync().ConfigureAwait(false);
            await _syncedTimeEntriesDatabase.DeleteAllForTenantAsync().ConfigureAwait(false);
            // Tag combinations are deleted for the current user in multitenant mode; with a null
            // id in the single-tenant case.
            await _tagCombinationsCache.DeleteFromCacheAndDatabaseAsync(_multitenancySettings.Enabled ? _userAccessor.User.UserId : null).ConfigureAwait(false);
        }
        finally
        {
            updater.Dispose();
        }
    }
    
    private void StartAndForget()
    {
        // Runs the tenant's tag combination initialisation as a tracked background task for the
        // current user. The two translation keys label its progress and its failure.
        _longRunningTaskRunner.StartAndForget(_userAccessor.User.UserId, "Scoro/getTasks", "scoro.gettingTasks", "scoro.errorGettingTasks", null, ct => _tagCombinationsUpdater.InitStoredTagCombinationForTenantAsync(ct));
    }

    private async Task RemovePluginUsersDataAsync(CancellationToken cancellationToken)
    {
        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        foreach (var user in users)
        {
            // Reads each user's own scope and skips users with no stored Scoro login, so only
            // users with data get an updater and a commit.
            if (_globalAppSettings.GetSnapshot(new[] { new SettingsScope("User", user.UserId.ToString()) }).GetScoroUserData(_encryption) == null)
            {
                continue;
            }

            var updater = await _globalAppSettings.GetUpdaterAsync(new[] { new SettingsScope("User", user.UserId.ToString()) });
            // The using block disposes each user's updater before the next user is processed.
            using (updater)
            {
                updater.DeleteScoro();
                await updater.CommitAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Returns true when a user other than the current one already has stored Scoro data with the
    /// same Scoro user id. For example, connecting Scoro id 17 while local user 5 already stores id
    /// 17 gives true, which blocks the save.
    /// </summary>
    private async Task<bool> CheckIfScoroUserAlreadyExistsAsync(int userId, CancellationToken cancellationToken)
    {
        if (_multitenancySettings.Enabled)
        {
            return false;
        }

        return (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
            .Where(user => user.UserId != _userAccessor.User.UserId)
            .Select(user => _globalAppSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetScoroUserData(_encryption))
            .Any(userData => userData?.UserId == userId);
    }
    
    private string CreateErrorMessage(Translation translation, string message)
    {
        // The translated prefix and the message are joined and URL-encoded, because the result is
        // placed in a message URL.
        return EncodeMessage(translation.Mapper.GetValueOrDefault("jira.connectionError") + message);
    }

    private string EncodeMessage(string message)
    {
        return HttpUtility.UrlEncode(message);
    }
}
