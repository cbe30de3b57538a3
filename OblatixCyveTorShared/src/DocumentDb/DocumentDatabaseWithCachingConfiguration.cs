/*
 * Gathers the functions DocumentDatabaseWithCaching calls: turning documents into entities,
 * turning ids into table keys and back, reading the version compared on update, and how long a
 * loaded set is reused.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb;

public static class DocumentDatabaseWithCachingConfiguration
{
    public static DocumentDatabaseWithCachingConfiguration<TDocument, TId, TEntity> Create<TDocument, TId, TEntity>(DocumentConfiguration<TDocument> documentConfiguration,
        Func<TDocument, TEntity> toEntity, Func<string, TId> parseId, Func<TEntity, TDocument> toDocument, Func<TId, string> formatId, Func<TEntity, TId> getEntityId,
        Func<TDocument, RandomSequence?> getVersion, Func<TDocument, DateTime?> getUpdatedUtcTime, TimeSpan cacheMaxAge) where TId : notnull =>
        new(documentConfiguration, toEntity, parseId, toDocument, formatId, getEntityId, getVersion, getUpdatedUtcTime, cacheMaxAge);
}

/// <summary>
/// FormatId and ParseId are used as inverses: rows are saved and deleted under FormatId(id), while
/// the cache is keyed by ParseId of each document's id text.
/// </summary>
public record DocumentDatabaseWithCachingConfiguration<TDocument, TId, TEntity>(DocumentConfiguration<TDocument> DocumentConfiguration,
    Func<TDocument, TEntity> ToEntity, Func<string, TId> ParseId, Func<TEntity, TDocument> ToDocument, Func<TId, string> FormatId, Func<TEntity, TId> GetEntityId,
    Func<TDocument, RandomSequence?> GetVersion, Func<TDocument, DateTime?> GetUpdatedUtcTime, TimeSpan CacheMaxAge) where TId : notnull;
