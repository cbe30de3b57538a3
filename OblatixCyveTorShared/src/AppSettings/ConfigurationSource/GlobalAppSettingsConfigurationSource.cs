/*
 * Exposes the global settings to the .NET configuration system and reloads them whenever the
 * settings change. Only simple JSON values become configuration entries, stored as strings and
 * looked up without regard to case.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings.ConfigurationSource;

/// <summary>
/// Shows the global settings to the framework's configuration, keeping up with their changes.
/// Values that are objects or arrays are left out.
/// </summary>
public class GlobalAppSettingsConfigurationSource : IConfigurationSource
{
    private readonly GlobalAppSettings _globalAppSettings;

    public GlobalAppSettingsConfigurationSource(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Each Build call creates a new provider, and each provider subscribes to settings changes
    /// separately.
    /// </summary>
    public IConfigurationProvider Build(IConfigurationBuilder builder) => new Provider(_globalAppSettings);

    private class Provider : ConfigurationProvider
    {
        private readonly GlobalAppSettings _globalAppSettings;

        public Provider(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
            // On every settings change, the provider reloads its data and then signals a reload so
            // configuration readers see the new values.
            globalAppSettings.Subscribe(_ =>
            {
                Load();
                OnReload();
            });
        }

        public override void Load()
        {
            // Example: a numeric value of 5 is stored as "5", while an object or array value is
            // left out. A dotted key such as email.hostName stays a single flat key, because the
            // framework nests keys on colons.
            Data = _globalAppSettings.GetSnapshotForGlobalScope().GetDynamicSettings()
                .Where(kv => kv.Value is JValue)
                .ToDictionary(kv => kv.Key, kv => ((JValue) kv.Value).ToString(), StringComparer.OrdinalIgnoreCase)!;
        }
    }
}
