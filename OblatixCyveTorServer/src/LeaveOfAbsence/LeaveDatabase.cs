/*
 * Stores leave records as documents in a caching document database, scoped to the current tenant.
 * Reads return only the tenant user's leaves when the tenant has a UserId, and they map each
 * stored approval status through the current app setting. Saves and deletes of one leave id run
 * one at a time under a keyed lock. They check edit rights whenever the leave belongs to someone
 * other than the current user. A completed save is then reported to an observer with the before
 * and after states. Configure must run before any other member, because it creates the underlying
 * database.
 */
using System.Data;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public class LeaveDatabase : IDocumentDatabase
{
    private readonly DocumentDatabaseWithCachingFactory _documentDatabaseFactory;
    private readonly ITenantAccessor _tenantAccessor;
    private readonly IUserAccessor _userAccessor;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _appSettings;
    /// <summary>
    /// Null until Configure assigns it. Every data method dereferences it with the null-forgiving
    /// operator.
    /// </summary>
    private DocumentDatabaseWithCaching<LeaveDocument, int, LeaveDocument>? _documentDatabase;
    private readonly AsyncLockWithKey _updateLock = new(true);
    private readonly IObserver<LeaveSaved> _leaveSavedObserver;
    private readonly Server.Security.AuthorizationReader _authorizationReader;

    /// <summary>
    /// A null UserId on the tenant means no per-user filtering. Otherwise only that user's
    /// documents are visible.
    /// </summary>
    private Tenant Tenant => _tenantAccessor.Tenant;

    public LeaveDatabase(DocumentDatabaseWithCachingFactory documentDatabaseFactory, ITenantAccessor tenantAccessor, IUserAccessor userAccessor, IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings appSettings, IObserver<LeaveSaved> leaveSavedObserver, Server.Security.AuthorizationReader authorizationReader)
    {
        _documentDatabaseFactory = documentDatabaseFactory;
        _tenantAccessor = tenantAccessor;
        _userAccessor = userAccessor;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _appSettings = appSettings;
        _leaveSavedObserver = leaveSavedObserver;
        _authorizationReader = authorizationReader;
    }

    public async Task<Leave[]> GetAllAsync(CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("LeaveDatabase.GetAllAsync");

        var tenant = Tenant.UserId;
        var entities = await _documentDatabase!.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Built once per call, so every leave in this result is mapped with the same settings
        // snapshot.
        var approvalStatusTransformation = GetApprovalStatusTransformation();
        return entities.Where(d => tenant is null || d.UserId == tenant.Value).Select(i => i.CreateLeave(approvalStatusTransformation)).ToArray();
    }

    public async Task<Leave?> GetAsync(int id, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("LeaveDatabase.GetAsync");

        // A missing document and one owned by a different user than the tenant's both yield null,
        // so callers cannot tell the two apart.
        if ((await _documentDatabase!.GetSingleAsync(id, cancellationToken).ConfigureAwait(false)) is not { } document || Tenant.UserId is not null && document.UserId != Tenant.UserId)
            return null;

        return document.CreateLeave(GetApprovalStatusTransformation());
    }

    public async Task<Leave> SaveAsync(Leave leave, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("LeaveDatabase.SaveAsync");

        // Checks rights for the incoming owner before taking the lock. A changed owner is checked
        // again inside the lock.
        await AssertAuthorizedForEditLeaveAsync(leave.UserId, cancellationToken).ConfigureAwait(false);

        Leave? leaveBefore;
        Leave leaveAfter;
        // The lock is keyed by the leave id as a string. Concurrent saves or deletes of the same
        // id wait for each other, and different ids proceed independently.
        using (await _updateLock.LockAsync(leave.Id.ToString(), cancellationToken).ConfigureAwait(false))
        {
            var tenant = Tenant.UserId;
            var existingDocument = await _documentDatabase!.GetSingleAsync(leave.Id, cancellationToken).ConfigureAwait(false);
            if (existingDocument is null)
            {
                // A null before-state tells observers that this save created the leave.
                leaveBefore = null;
                leaveAfter = (await _documentDatabase!.CreateAsync(LeaveDocument.Create(leave), cancellationToken).ConfigureAwait(false)).CreateLeave(null);
            }
            else
            {
                // An existing leave owned by a user other than the tenant's is reported as not
                // found. An exception is thrown here rather than a new record being created.
                if (existingDocument is null || tenant is not null && existingDocument.UserId != tenant.Value)
                    throw new DBConcurrencyException($"Leave {leave.Id} not found");

                // Moving a leave to another user also needs rights over the previous owner.
                // Example: the existing owner is 5, the new owner is 8, and the caller is user 8.
                // The first check passes as the caller's own leave, and this one checks rights
                // over user 5.
                if (existingDocument.UserId != leave.UserId)
                    await AssertAuthorizedForEditLeaveAsync(existingDocument.UserId, cancellationToken).ConfigureAwait(false);

                leaveBefore = existingDocument.CreateLeave(GetApprovalStatusTransformation());
                leaveAfter = (await _documentDatabase!.UpdateAsync(LeaveDocument.Create(leave), cancellationToken).ConfigureAwait(false)).CreateLeave(null);
            }
        }
        // Runs after the lock is released and only when the write succeeded. An exception above
        // skips the notification.
        _leaveSavedObserver.OnNext(new LeaveSaved(leaveBefore, leaveAfter));
        return leaveAfter;
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("LeaveDatabase.DeleteAsync");

        using (await _updateLock.LockAsync(id.ToString(), cancellationToken).ConfigureAwait(false))
        {
            var existingDocument = await _documentDatabase!.GetSingleAsync(id, cancellationToken).ConfigureAwait(false);
            // Deleting a missing leave, or another tenant user's leave, silently does nothing.
            if (existingDocument is null || Tenant.UserId is not null && existingDocument.UserId != Tenant.UserId)
                return;

            await AssertAuthorizedForEditLeaveAsync(existingDocument.UserId, cancellationToken).ConfigureAwait(false);
            await _documentDatabase.DeleteAsync(existingDocument, cancellationToken).ConfigureAwait(false);
        }
    }

    public void Configure()
    {
        // Ids are not generated, so the caller's Leave.Id is the key. The owner is derived from
        // UserId, and UserId and Timestamp are kept out of the serialized body. Each write
        // computes the next timestamp from the stored one.
        var documentConfig = DocumentConfiguration.Create<LeaveDocument>()
            .SetDocumentType("Leave")
            .SetId(e => e.Id, generateId: false)
            .SetComputedOwner(e => e.UserId.ToString())
            .DoNotSerialize(u => u.UserId)
            .SetComputedTimestamp(e => e.Timestamp, t => RandomSequence.Parse(t).Next().Format())
            .SetUpdatedUtcTime(e => e.UpdatedUtcTime, generateNew: false)
            .DoNotSerialize(e => e.Timestamp)
            .SetUpdateDocumentMetadata((d, dm) =>
            {
                // Restores Id, UserId and Timestamp from the document metadata, since the
                // serialized body omits UserId and Timestamp.
                d.Id = Convert.ToInt32(dm.Id);
                d.UserId = Convert.ToInt32(dm.Owner);
                d.Timestamp = dm.Timestamp;
                d.UpdatedUtcTime = d.UpdatedUtcTime;
                return d;
            });

        // Uses identity mappings between document and entity, int and string conversions for the
        // key, and the parsed Timestamp as the version. It also passes UpdatedUtcTime and a
        // five-minute span.
        _documentDatabase = _documentDatabaseFactory.Create(
            DocumentDatabaseWithCachingConfiguration.Create(
                documentConfig,
                d => d,
                Convert.ToInt32,
                d => d,
                Convert.ToString,
                e => e.Id,
                d => RandomSequence.Parse(d.Timestamp),
                t => t.UpdatedUtcTime,
                TimeSpan.FromMinutes(5)));
    }

    /// <summary>
    /// With approval required, a null or NotRequired status reads as Approved and any other status
    /// is kept. With approval not required, every status reads as NotRequired.
    /// </summary>
    private Func<LeaveApprovalStatus?, LeaveApprovalStatus> GetApprovalStatusTransformation()
    {
        LeaveApprovalStatus ApprovalRequired(LeaveApprovalStatus? approvalStatus) => approvalStatus is null or LeaveApprovalStatus.NotRequired ? LeaveApprovalStatus.Approved : approvalStatus.Value;
        LeaveApprovalStatus ApprovalNotRequired(LeaveApprovalStatus? approvalStatus) => LeaveApprovalStatus.NotRequired;

        return _appSettings.GetSnapshot().GetLeaveApprovalRequired() ? ApprovalRequired : ApprovalNotRequired;
    }

    /// <summary>
    /// No check is made when there is no current user, or when the leave belongs to the current
    /// user. Otherwise the authorization token must allow editing leave requests for that user.
    /// </summary>
    private async Task AssertAuthorizedForEditLeaveAsync(int leaveUserId, CancellationToken cancellationToken)
    {
        // Samo adminu ili ovlaÅ¡tenoj osobi u timu je dozvoljeno editirati offday.
        if (_userAccessor.HasValue && leaveUserId != _userAccessor.User.UserId)
            await _authorizationReader.AssertAuthorizedAsync(_authorizationTokenAccessor.Token, leaveUserId, Operation.EditLeaveOfAbsenceRequests, cancellationToken);
    }
}
