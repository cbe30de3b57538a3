using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.Scoro.Sync.SyncedTimeEntries;

/// <summary>
/// A tag activity sent to Scoro: the Scoro time entry made from it and the entry as last sent.
/// </summary>
public record ScoroSyncedTimeEntry(string Tenant, string ActivityId, int UserId, int TimeEntryId, string Content);

/// <summary>
/// The tag activities of the tenant sent to Scoro, kept in the core database.
/// </summary>
public class ScoroSyncedTimeEntriesDatabase(DocumentDatabase documentDatabase, ITenantAccessor tenantAccessor)
{
    private const string DocumentType = "ScoroSyncedTimeEntries";

    public string Tenant => tenantAccessor.Tenant.UserId?.ToString() ?? "all";

    public async Task<ScoroSyncedTimeEntry[]> GetAllForTenantAsync(CancellationToken cancellationToken) =>
        (await documentDatabase.GetAllAsync<ScoroSyncedTimeEntry>(DocumentType, cancellationToken).ConfigureAwait(false)).Where(e => e.Tenant == Tenant).ToArray();

    public Task SaveAsync(ScoroSyncedTimeEntry entry, CancellationToken cancellationToken) =>
        documentDatabase.SaveAsync(DocumentType, $"{entry.Tenant}/{entry.ActivityId}", entry, cancellationToken);

    public Task DeleteAsync(ScoroSyncedTimeEntry entry, CancellationToken cancellationToken) =>
        documentDatabase.DeleteAsync(DocumentType, $"{entry.Tenant}/{entry.ActivityId}", cancellationToken);

    public async Task DeleteAllForTenantAsync()
    {
        foreach (var entry in await GetAllForTenantAsync(CancellationToken.None).ConfigureAwait(false))
        {
            await DeleteAsync(entry, CancellationToken.None).ConfigureAwait(false);
        }
    }
}
