using System.Collections.Concurrent;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace CyveTor.Server.Plugins.Scoro;

/// <summary>
/// A Scoro task as the tags it is offered under.
/// </summary>
public record ScoroTagCombination(int TaskId, string[] Tags);

/// <summary>
/// The tag combinations made from the Scoro tasks, for one user (the tasks assigned to the user) or
/// for everyone (no user id); kept in the core database and in memory.
/// </summary>
public class TagCombinationsCache(DocumentDatabase documentDatabase)
{
    private const string DocumentType = "ScoroTagCombinations";
    private readonly ConcurrentDictionary<string, ScoroTagCombination[]> _cache = new();

    public async Task<ScoroTagCombination[]> GetAsync(int? userId, CancellationToken cancellationToken)
    {
        var key = Key(userId);
        if (_cache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        return _cache[key] = await documentDatabase.GetAsync<ScoroTagCombination[]>(DocumentType, key, cancellationToken).ConfigureAwait(false) ?? [];
    }

    public async Task SaveAsync(int? userId, ScoroTagCombination[] tagCombinations, CancellationToken cancellationToken)
    {
        await documentDatabase.SaveAsync(DocumentType, Key(userId), tagCombinations, cancellationToken).ConfigureAwait(false);
        _cache[Key(userId)] = tagCombinations;
    }

    public async Task DeleteFromCacheAndDatabaseAsync(int? userId)
    {
        await documentDatabase.DeleteAsync(DocumentType, Key(userId), CancellationToken.None).ConfigureAwait(false);
        _cache.TryRemove(Key(userId), out _);
    }

    private static string Key(int? userId) => userId?.ToString() ?? "all";
}
