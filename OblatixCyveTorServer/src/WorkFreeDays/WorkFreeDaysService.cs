/*
 * Saves work-free days to the settings, in the tenant's scope when multitenancy is on and
 * otherwise in the global scope. Duplicate dates are dropped and the rest are sorted before the
 * write is committed.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// Keeps the work-free days, one a date, for the tenant or else the whole server.
/// </summary>
public class WorkFreeDaysService(GlobalAppSettings appSettings, IMultitenancySettings multitenancySettings)
{
    /// <summary>
    /// WorkFreeDaysHttpClient parses service dates with this same format.
    /// </summary>
    public const string WorkFreeDayDateFormat = "yyyy-MM-dd";

    public async Task SaveAsync(WorkDayWithName[] days, CancellationToken cancellationToken)
    {
        using var updater = multitenancySettings.Enabled
            ? await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false)
            : await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        // DistinctBy keeps the first entry for each date, so a later name for the same date is
        // dropped.
        updater.SetWorkFreeDays(days.DistinctBy(d => d.Date).OrderBy(d => d.Date).ToArray());
        // Nothing is stored until this commit.
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
