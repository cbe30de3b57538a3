using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace CyveTor.Server.Plugins.Scoro.Reporting.Database;

/// <summary>
/// How the last sync of a user's time to Scoro went: the entries created, changed and deleted, or
/// the error that stopped it.
/// </summary>
public record ScoroSyncReport(string Tenant, int UserId, DateTime UtcTime, int Created, int Changed, int Deleted, string? Error);

/// <summary>
/// The last sync report of each user of the tenant, kept in the core database.
/// </summary>
public class ScoroSyncReportDatabase(DocumentDatabase documentDatabase, ITenantAccessor tenantAccessor)
{
    private const string DocumentType = "ScoroSyncReports";

    private string Tenant => tenantAccessor.Tenant.UserId?.ToString() ?? "all";

    public Task SaveAsync(int userId, DateTime utcTime, int created, int changed, int deleted, string? error, CancellationToken cancellationToken) =>
        documentDatabase.SaveAsync(DocumentType, $"{Tenant}/{userId}", new ScoroSyncReport(Tenant, userId, utcTime, created, changed, deleted, error), cancellationToken);

    public async Task DeleteAllAsync()
    {
        foreach (var report in (await documentDatabase.GetAllAsync<ScoroSyncReport>(DocumentType, CancellationToken.None).ConfigureAwait(false)).Where(r => r.Tenant == Tenant))
        {
            await documentDatabase.DeleteAsync(DocumentType, $"{report.Tenant}/{report.UserId}", CancellationToken.None).ConfigureAwait(false);
        }
    }
}
