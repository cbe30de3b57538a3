/*
 * Keeps each user's tag colours in one document keyed by the user id. SaveAsync reads the whole
 * map, sets one entry and writes the map back.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport;

/// <summary>
/// The colours users gave their tags: one "TagColors" document per user, tag (lower case) to
/// colour.
/// </summary>
public class TagColorDatabase(DocumentDatabase documentDatabase)
{
    private const string DocumentType = "TagColors";

    /// <summary>
    /// A user without a document gets an empty map, so callers need no null check.
    /// </summary>
    public async Task<Dictionary<string, string>> GetAsync(int userId, CancellationToken cancellationToken) =>
        await documentDatabase.GetAsync<Dictionary<string, string>>(DocumentType, userId.ToString(), cancellationToken).ConfigureAwait(false) ?? new Dictionary<string, string>();

    public async Task SaveAsync(int userId, string tag, string color, CancellationToken cancellationToken)
    {
        var colors = await GetAsync(userId, cancellationToken).ConfigureAwait(false);
        // Lower-casing makes "Work" and "work" share one entry, and a later colour replaces the
        // earlier one.
        colors[tag.ToLowerInvariant()] = color;
        await documentDatabase.SaveAsync(DocumentType, userId.ToString(), colors, cancellationToken).ConfigureAwait(false);
    }
}
