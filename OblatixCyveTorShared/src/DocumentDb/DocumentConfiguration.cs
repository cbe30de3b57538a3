using System.Linq.Expressions;

namespace Oblatix.CyveTor.Shared.DocumentDb;

public static class DocumentConfiguration
{
    public static DocumentConfiguration<T> Create<T>() => new();
}

/// <summary>
/// How a document type is stored: its type name, id, owner and timestamp (kept beside the document
/// as its metadata, and given back to it through the metadata update when it is read), and the
/// members left out of the stored JSON.
/// </summary>
public class DocumentConfiguration<T>
{
    public string DocumentType { get; private set; } = typeof(T).Name;
    public Func<T, object> GetId { get; private set; } = _ => throw new InvalidOperationException("No id is set.");
    public Func<T, string?> GetOwner { get; private set; } = _ => null;
    public Func<T, string?> GetTimestamp { get; private set; } = _ => null;
    public Func<string?, string> NextTimestamp { get; private set; } = _ => RandomSequence.First().Format();
    public Func<T, DocumentMetadata, T> UpdateDocumentMetadata { get; private set; } = (d, _) => d;
    public List<string> NotSerialized { get; } = [];

    public DocumentConfiguration<T> SetDocumentType(string documentType) => Set(() => DocumentType = documentType);

    /// <summary>
    /// Without generateId the id is the document's own; the store generates none.
    /// </summary>
    public DocumentConfiguration<T> SetId<TId>(Func<T, TId> id, bool generateId) => Set(() => GetId = d => id(d)!);

    public DocumentConfiguration<T> SetComputedOwner(Func<T, string> owner) => Set(() => GetOwner = owner);

    /// <summary>
    /// Each save stores the timestamp next computes from the one the document has.
    /// </summary>
    public DocumentConfiguration<T> SetComputedTimestamp(Func<T, string?> timestamp, Func<string?, string> next) => Set(() => (GetTimestamp, NextTimestamp) = (timestamp, next));

    public DocumentConfiguration<T> SetUpdatedUtcTime(Func<T, DateTime?> updatedUtcTime, bool generateNew) => this;

    public DocumentConfiguration<T> DoNotSerialize<TMember>(Expression<Func<T, TMember>> member) => Set(() => NotSerialized.Add(((MemberExpression)member.Body).Member.Name));

    public DocumentConfiguration<T> SetUpdateDocumentMetadata(Func<T, DocumentMetadata, T> update) => Set(() => UpdateDocumentMetadata = update);

    private DocumentConfiguration<T> Set(Action set)
    {
        set();
        return this;
    }
}

public record DocumentMetadata(string Id, string? Owner, string? Timestamp);
