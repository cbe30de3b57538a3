/*
 * Loads the stored application assignments from settings and wraps them in a record that can leave
 * out browser entries.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;

/// <summary>
/// The assignments of applications, of the tenant or else the whole server.
/// </summary>
public class ProductivityAssignmentsReader(GlobalAppSettings appSettings, IMultitenancySettings multitenancySettings)
{
    public Task<ProductivityAssignments> GetAsync(CancellationToken cancellationToken)
    {
        // With multitenancy off the global-scope snapshot is read; with it on, GetSnapshot is used
        // instead.
        var snapshot = multitenancySettings.Enabled ? appSettings.GetSnapshot() : appSettings.GetSnapshotForGlobalScope();
        return Task.FromResult(new ProductivityAssignments(snapshot.GetProductivityAssignments()));
    }
}

public record ProductivityAssignments(Assignment[] All)
{
    /// <summary>
    /// Leaves out assignments whose application key is a known browser name, compared without
    /// regard to case.
    /// </summary>
    public IEnumerable<Assignment> AllExcludingBrowsers => All.Where(a => !Browsers.IsBrowser(a.Key.Group.Key));
}
