using Autofac;
using System.Threading.Tasks;
using System.Threading;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.Multitenancy;
using System.Linq;

namespace Oblatix.CyveTor.Server.Settings.Migrations
{
    public class DefaultSettingsMigrationService
    {
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly DatabaseUpgrades _databaseUpgrades;
        private readonly DocumentDatabase _documentDatabase;
        private readonly IMultitenancySettings _multitenancySettings;

        public DefaultSettingsMigrationService(
            GlobalAppSettings globalAppSettings,
            DatabaseUpgrades databaseUpgrades,
            DocumentDatabase documentDatabase,
            IMultitenancySettings multitenancySettings)
        {
            _globalAppSettings = globalAppSettings;
            _databaseUpgrades = databaseUpgrades;
            _documentDatabase = documentDatabase;
            _multitenancySettings = multitenancySettings;
        }

        public async Task MigrateAsync(CancellationToken cancellationToken = default)
        {
            // The migration runs only on a fresh document database; any recorded FromVersion means
            // an existing install, and its settings are left untouched.
            if (_databaseUpgrades.Get(_documentDatabase.ConnectionInfoKey, "Document").FromVersion != null)
                return;

            using var updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);

            // The global-scope snapshot is checked rather than the updater, so the default
            // profiles are written only when no client settings were ever stored at global scope.
            if (_globalAppSettings.GetSnapshotForGlobalScope().GetClientSettings() == null)
            {
                // For CyveTor Server 3, set new settings as they're not by default
                var previousSettings = updater.GetClientSettings();

                // The with-expression makes a copy, so the record read from the updater is not
                // changed in place. Each profile is copied with Enabled set to true; a null
                // Profiles array stays null.
                var clientSettings = previousSettings with
                {
                    Profiles = previousSettings.Profiles?
                        .Select(p => p with { Enabled = true })
                        .ToArray()
                };

                updater.SetClientSettings(clientSettings);
            }

            if (_multitenancySettings.Enabled)
            {
                // For CyveTor Team Server, by default default environment tag combinations permission is AddNewCombinations instead of UseOnly
                updater.SetAllowAppendTags(true);
            }

            // Active time is reset on every fresh database to user-controlled with an empty
            // include list.
            updater.SetWorkTimeActiveTime(settings: new ServerActiveTimeSettings(
                source: ActiveTimeSource.UserControlled,
                tagsType: ActiveTagsType.Include,
                tags: new string[0]));

            // Nothing is persisted until this commit; an exception above leaves stored settings
            // unchanged.
            await updater.CommitAsync().ConfigureAwait(false);
        }
    }
}
