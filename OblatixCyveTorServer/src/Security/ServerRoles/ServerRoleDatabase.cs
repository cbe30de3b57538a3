/*
 * Stores each resource role's member ids as one document keyed by the formatted ResourceRoleKey,
 * sorted and without duplicates. Adding, removing and setting members all go through UpdateAsync.
 * UpdateAsync reads the current members, applies a function, and writes the result, or deletes the
 * document when no members remain; then it notifies the observer. A semaphore runs these updates
 * one at a time within this instance, so two concurrent changes cannot overwrite each other's
 * read.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// The members of each role on each resource, one "ServerRoleMembers" document per resource role.
/// Every change is published as ServerRoleMembersUpdated.
/// </summary>
public class ServerRoleDatabase : IDocumentDatabase
{
    private const string DocumentType = "ServerRoleMembers";

    private readonly DocumentDatabase _documentDatabase;
    private readonly IObserver<ServerRoleMembersUpdated> _serverRoleMembersUpdatedObserver;
    /// <summary>
    /// A single permit, so only one read-change-write runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _updateLock = new(1, 1);

    public ServerRoleDatabase(DocumentDatabase documentDatabase, IObserver<ServerRoleMembersUpdated> serverRoleMembersUpdatedObserver)
    {
        _documentDatabase = documentDatabase;
        _serverRoleMembersUpdatedObserver = serverRoleMembersUpdatedObserver;
    }

    /// <summary>
    /// These documents need no setup.
    /// </summary>
    public void Configure()
    {
    }

    public async Task<ServerRoleMember[]> GetServerRoleMembersAsync(CancellationToken cancellationToken)
    {
        var documents = await _documentDatabase.GetAllAsync<RoleMembersDocument>(DocumentType, cancellationToken).ConfigureAwait(false);
        // Each document yields one member per stored id, with its key string parsed back into a
        // ResourceRoleKey.
        return documents
            .SelectMany(d => d.MemberIds.Select(id => new ServerRoleMember(id, ResourceRoleKey.Parse(d.ResourceRoleKey)!)))
            .ToArray();
    }

    public async Task<int[]> GetServerRoleMembersAsync(ResourceRoleKey resourceRoleKey, CancellationToken cancellationToken)
    {
        var document = await _documentDatabase.GetAsync<RoleMembersDocument>(DocumentType, resourceRoleKey.Format(), cancellationToken).ConfigureAwait(false);
        // A role without a document has no members.
        return document?.MemberIds ?? [];
    }

    public Task AddMembersAsync(ResourceRoleKey resourceRoleKey, CancellationToken cancellationToken, params int[] userIds)
    {
        // Union drops duplicates; for example, members [1,3] plus [3,5] gives [1,3,5].
        return UpdateAsync(resourceRoleKey, members => members.Union(userIds), cancellationToken);
    }

    public Task RemoveMembersAsync(ResourceRoleKey resourceRoleKey, CancellationToken cancellationToken, params int[] userIds)
    {
        // Removing the last member deletes the document.
        return UpdateAsync(resourceRoleKey, members => members.Except(userIds), cancellationToken);
    }

    public Task SetMembersAsync(ResourceRoleKey resourceRoleKey, CancellationToken cancellationToken, params int[] userIds)
    {
        // Replaces all the members; an empty list deletes the document.
        return UpdateAsync(resourceRoleKey, _ => userIds.Distinct(), cancellationToken);
    }

    private async Task UpdateAsync(ResourceRoleKey resourceRoleKey, Func<int[], IEnumerable<int>> update, CancellationToken cancellationToken)
    {
        await _updateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var id = resourceRoleKey.Format();
            // Sorted so the stored list has a stable order, whatever order the update function
            // returns.
            var members = update(await GetServerRoleMembersAsync(resourceRoleKey, cancellationToken).ConfigureAwait(false)).Order().ToArray();

            // No empty documents are kept, so a missing document means the role has no members.
            if (members.Length == 0)
            {
                await _documentDatabase.DeleteAsync(DocumentType, id, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await _documentDatabase.SaveAsync(DocumentType, id, new RoleMembersDocument(id, members), cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _updateLock.Release();
        }

        // Notified after the lock is released, so an observer that changes roles in turn does not
        // wait on the permit this call holds. If the write throws, this is not reached, so
        // observers hear only of saved changes.
        _serverRoleMembersUpdatedObserver.OnNext(new ServerRoleMembersUpdated(resourceRoleKey));
    }

    private record RoleMembersDocument(string ResourceRoleKey, int[] MemberIds);
}
