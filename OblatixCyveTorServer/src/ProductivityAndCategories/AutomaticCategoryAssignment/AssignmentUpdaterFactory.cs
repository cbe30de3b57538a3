using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;

/// <summary>
/// Changes the assignments of applications, of the tenant or else the whole server; nothing is
/// stored before CommitAsync.
/// </summary>
public class AssignmentUpdaterFactory(GlobalAppSettings appSettings, IMultitenancySettings multitenancySettings)
{
    public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
    {
        var updater = multitenancySettings.Enabled
            ? await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false)
            : await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        return new AssignmentUpdater(updater, (updater.Get<Assignment[]?>("productivity.assignments") ?? []).ToList());
    }
}

public sealed class AssignmentUpdater(IGlobalAppSettingsUpdater updater, List<Assignment> assignments) : IDisposable
{
    public IReadOnlyList<Assignment> Assignments => assignments;

    public void DeleteAll() => assignments.Clear();

    /// <summary>
    /// Replaces the assignment with the same key.
    /// </summary>
    public void Set(Assignment assignment)
    {
        assignments.RemoveAll(a => a.Key == assignment.Key);
        assignments.Add(assignment);
    }

    public Task CommitAsync(CancellationToken cancellationToken)
    {
        updater.SetProductivityAssignments(assignments.ToArray());
        return updater.CommitAsync(cancellationToken);
    }

    public void Dispose() => updater.Dispose();
}
