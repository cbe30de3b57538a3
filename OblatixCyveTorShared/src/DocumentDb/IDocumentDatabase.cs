namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// A store of documents in the core database; Configure runs once at start.
/// </summary>
public interface IDocumentDatabase
{
    void Configure();
}
