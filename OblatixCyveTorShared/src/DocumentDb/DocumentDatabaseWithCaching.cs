/*
 * Keeps every document of one type in a dictionary keyed by parsed id. Documents are loaded
 * through DocumentDatabase and stored there wrapped with their owner and timestamp. One semaphore
 * serialises loads, saves and deletes, so the cache and the table change together. Reads build
 * entities with the configuration's ToEntity from a copy of the dictionary. Saves check existence
 * and version against the cached copy, write the wrapped record, then put the re-read document
 * into the cache.
 */
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// Builds a cache for any configuration, with every cache it makes sharing the one DocumentDatabase
/// it was given.
/// </summary>
public class DocumentDatabaseWithCachingFactory(DocumentDatabase documentDatabase)
{
    public DocumentDatabaseWithCaching<TDocument, TId, TEntity> Create<TDocument, TId, TEntity>(DocumentDatabaseWithCachingConfiguration<TDocument, TId, TEntity> configuration)
        where TId : notnull => new(documentDatabase, configuration);
}

/// <summary>
/// Documents of one type with their metadata (owner, timestamp), all kept in memory and read again
/// from the database when older than the configuration's cache age. An update must carry the
/// timestamp that is stored, or it throws DBConcurrencyException; each save stores a new one.
/// </summary>
public class DocumentDatabaseWithCaching<TDocument, TId, TEntity>(DocumentDatabase documentDatabase, DocumentDatabaseWithCachingConfiguration<TDocument, TId, TEntity> configuration)
    where TId : notnull
{
    private static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings.Default);
    /// <summary>
    /// Held around every use of _documents and _loadedUtcTime, database calls included, so only one
    /// operation of this instance runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// Null until the first load; after that, saves and deletes edit it in place rather than
    /// forcing a reload.
    /// </summary>
    private Dictionary<TId, TDocument>? _documents;
    private DateTime _loadedUtcTime;

    private DocumentConfiguration<TDocument> DocumentConfiguration => configuration.DocumentConfiguration;

    public async Task<TEntity[]> GetAllAsync(CancellationToken cancellationToken)
    {
        return (await LoadAsync(cancellationToken).ConfigureAwait(false)).Values.Select(configuration.ToEntity).ToArray();
    }

    public async Task<TEntity?> GetSingleAsync(TId id, CancellationToken cancellationToken)
    {
        return (await LoadAsync(cancellationToken).ConfigureAwait(false)).TryGetValue(id, out var document) ? configuration.ToEntity(document) : default;
    }

    public Task<TEntity> CreateAsync(TDocument document, CancellationToken cancellationToken) => SaveAsync(document, true, cancellationToken);

    public Task<TEntity> UpdateAsync(TDocument document, CancellationToken cancellationToken) => SaveAsync(document, false, cancellationToken);

    public async Task DeleteAsync(TEntity entity, CancellationToken cancellationToken)
    {
        var id = configuration.GetEntityId(entity);
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await documentDatabase.DeleteAsync(DocumentConfiguration.DocumentType, configuration.FormatId(id), cancellationToken).ConfigureAwait(false);
            _documents?.Remove(id);
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<TEntity> SaveAsync(TDocument document, bool create, CancellationToken cancellationToken)
    {
        var id = configuration.ParseId(Convert.ToString(DocumentConfiguration.GetId(document))!);
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var documents = await LoadLockedAsync(cancellationToken).ConfigureAwait(false);
            var exists = documents.TryGetValue(id, out var stored);
            // Create fails if the id is already cached. Update fails if the id is missing, or if
            // GetVersion of the cached document differs from GetVersion of the incoming one. The
            // versions are compared with Equals, so two null versions count as equal.
            if (create ? exists : !exists || !Equals(configuration.GetVersion(stored!), configuration.GetVersion(document)))
            {
                throw new DBConcurrencyException($"{DocumentConfiguration.DocumentType} {id} was changed.");
            }

            // The stored timestamp is NextTimestamp applied to the document's current timestamp,
            // so every save writes a fresh one.
            var metadata = new DocumentMetadata(configuration.FormatId(id), DocumentConfiguration.GetOwner(document), DocumentConfiguration.NextTimestamp(DocumentConfiguration.GetTimestamp(document)));
            var content = JObject.FromObject(document!, Serializer);
            foreach (var member in DocumentConfiguration.NotSerialized)
            {
                // Members marked with DoNotSerialize are removed by their camel-cased name, so a
                // member Notes is removed as notes.
                content.Remove(member.ToCamelCase());
            }

            await documentDatabase.SaveAsync(DocumentConfiguration.DocumentType, metadata.Id, new StoredDocument(metadata.Owner, metadata.Timestamp, content), cancellationToken).ConfigureAwait(false);
            // The cached copy is rebuilt from the same JSON as the saved row, so dropped members
            // come back at their defaults, just as after a reload, and the new owner and timestamp
            // reach the document through UpdateDocumentMetadata.
            var saved = Read(metadata.Id, new StoredDocument(metadata.Owner, metadata.Timestamp, content));
            documents[id] = saved;
            return configuration.ToEntity(saved);
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<Dictionary<TId, TDocument>> LoadAsync(CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A copy, so callers can enumerate it after the semaphore is released while saves and
            // deletes change the original.
            return new Dictionary<TId, TDocument>(await LoadLockedAsync(cancellationToken).ConfigureAwait(false));
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<Dictionary<TId, TDocument>> LoadLockedAsync(CancellationToken cancellationToken)
    {
        // Reloads when nothing is loaded yet or when the last load is older than CacheMaxAge. For
        // example, with five minutes and a load at 10:00, a call at 10:06 reads the whole table
        // again and replaces the cache.
        if (_documents == null || DateTime.UtcNow - _loadedUtcTime > configuration.CacheMaxAge)
        {
            var stored = await documentDatabase.GetAllAsync<StoredDocument>(DocumentConfiguration.DocumentType, cancellationToken).ConfigureAwait(false);
            // Each key is the document's GetId value, turned into text by Convert.ToString and
            // parsed by ParseId; ToDictionary throws if two documents give the same key.
            _documents = stored.Select(s => Read(null, s)).ToDictionary(d => configuration.ParseId(Convert.ToString(DocumentConfiguration.GetId(d))!));
            _loadedUtcTime = DateTime.UtcNow;
        }

        return _documents;
    }

    private TDocument Read(string? id, StoredDocument stored)
    {
        var document = stored.Document.ToObject<TDocument>(Serializer)!;
        // A load has no row id at hand, so the metadata id falls back to the document's own id as
        // text.
        return DocumentConfiguration.UpdateDocumentMetadata(document, new DocumentMetadata(id ?? Convert.ToString(DocumentConfiguration.GetId(document))!, stored.Owner, stored.Timestamp));
    }

    /// <summary>
    /// The shape of each row's JSON: the owner and timestamp kept beside the document body.
    /// </summary>
    private record StoredDocument(string? Owner, string? Timestamp, JObject Document);
}
