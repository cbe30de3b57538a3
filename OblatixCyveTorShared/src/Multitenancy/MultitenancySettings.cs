/*
 * Reads the multitenancy switch from the settings each time Enabled is read, not once at
 * construction.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Multitenancy;

/// <summary>
/// Reads the setting multitenancy.enabled (false unless set).
/// </summary>
public class MultitenancySettings : IMultitenancySettings
{
    private readonly GlobalAppSettings _globalAppSettings;

    public MultitenancySettings(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// The global-scope snapshot is read, not a tenant's, so the switch applies to the whole
    /// server.
    /// </summary>
    public bool Enabled => _globalAppSettings.GetSnapshotForGlobalScope().Get<bool>("multitenancy.enabled");
}
