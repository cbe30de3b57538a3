/*
 * Keeps every user in an in-memory dictionary keyed by UserId, loaded from the document store by
 * Configure, and answers all reads from it without going to the store. Saves and deletes run one
 * at a time under one lock: each writes the store first and then publishes a new dictionary in
 * place of the old one. New users get their ids from a stored counter, and LockDeleteAsync hands
 * out a separate lock per user id.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The users, as "User" documents. All users are read once at start and kept in memory, so reads
/// need no database round trip; saves go to the database and then to memory.
/// </summary>
public class UserDatabase : IUserDatabase, IDocumentDatabase
{
    /// <summary>
    /// Document type of the user documents, and also the key under which the last-id counter
    /// document is stored.
    /// </summary>
    private const string DocumentType = "User";
    private const string LastUserIdDocumentType = "LastUserId";

    private readonly DocumentDatabase _documentDatabase;
    /// <summary>
    /// Serializes SaveAsync and DeleteAsync, so two new users cannot get the same id and no swap of
    /// _users drops another writer's change.
    /// </summary>
    private readonly SemaphoreSlim _saveLock = new(1, 1);
    private readonly System.Collections.Concurrent.ConcurrentDictionary<int, SemaphoreSlim> _deleteLocks = new();
    /// <summary>
    /// A published dictionary is never changed: writers copy it, change the copy and replace the
    /// reference, so a running enumeration sees a whole old or whole new set.
    /// </summary>
    private Dictionary<int, ServerUser> _users = new();
    private int _lastUserId;

    public UserDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public IEnumerable<ServerUser> Users => _users.Values;

    /// <summary>
    /// Must run before any read; until then _users is empty and _lastUserId is 0. It blocks on the
    /// store's calls.
    /// </summary>
    public void Configure()
    {
        _users = _documentDatabase.GetAllAsync<ServerUser>(DocumentType, CancellationToken.None).GetAwaiter().GetResult()
            .ToDictionary(u => u.UserId);
        _lastUserId = _documentDatabase.GetAsync<int>(LastUserIdDocumentType, DocumentType, CancellationToken.None).GetAwaiter().GetResult();
    }

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        return Task.FromResult(_users.Values.Where(query.Matches).OrderBy(u => u.UserId).ToArray());
    }

    public Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(_users.GetValueOrDefault(userId));
    }

    public Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds)
    {
        return GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken);
    }

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
    {
        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var saved = user;
            // Example: a counter of 7 and stored ids 1, 3 and 5 give id 8; with no users and a
            // counter of 0, DefaultIfEmpty yields 0 and the first id is 1. The counter is stored
            // before the user, so if the user save then fails, the id stays used.
            if (user.UserId == 0)
            {
                // An id is given once: the highest ever given is kept, so a deleted user's id is not given again.
                saved = user with { UserId = Math.Max(_lastUserId, _users.Keys.DefaultIfEmpty().Max()) + 1 };
                await _documentDatabase.SaveAsync(LastUserIdDocumentType, DocumentType, saved.UserId, cancellationToken).ConfigureAwait(false);
                _lastUserId = saved.UserId;
            }

            await _documentDatabase.SaveAsync(DocumentType, saved.UserId.ToString(), saved, cancellationToken).ConfigureAwait(false);
            _users = new Dictionary<int, ServerUser>(_users) { [saved.UserId] = saved };
            return saved;
        }
        finally
        {
            _saveLock.Release();
        }
    }

    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await _documentDatabase.DeleteAsync(DocumentType, userId.ToString(), cancellationToken).ConfigureAwait(false);
            var users = new Dictionary<int, ServerUser>(_users);
            users.Remove(userId);
            _users = users;
        }
        finally
        {
            _saveLock.Release();
        }
    }

    public async Task<IDisposable> LockDeleteAsync(int userId)
    {
        // One semaphore per user id, created on first use and kept in _deleteLocks; callers
        // locking the same id wait for one another, independently of _saveLock.
        var semaphore = _deleteLocks.GetOrAdd(userId, _ => new SemaphoreSlim(1, 1));
        await semaphore.WaitAsync().ConfigureAwait(false);
        return new Disposable(() => semaphore.Release());
    }
}
