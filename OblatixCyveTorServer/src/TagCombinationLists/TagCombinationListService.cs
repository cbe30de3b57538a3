/*
 * Reads and writes the approved tag combination list and works out which combinations apply to a
 * user. GetAsync chooses the source on every call: if the source setting names a file that exists,
 * that file is parsed; otherwise the stored document is returned. SaveAsync normalizes every
 * combination, rejecting invalid tags, before it stores the document. The lookup methods flatten
 * the groups into distinct combinations and return them together with a hash of their
 * newline-joined text.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// The approved tag combination list: the "TagCombinationList" document, or, with a file source
/// (setting tagging.tagCombinationListSource), the file as it is when read. In a file every line
/// is a tag combination; a line "[user1, user2]" starts the combinations of those users.
/// </summary>
public class TagCombinationListService(DocumentDatabase documentDatabase, GlobalAppSettings appSettings, TimeProvider timeProvider,
    IObserver<TagCombinationListFileUpdateCheckComplete> fileUpdateCheckComplete)
{
    private const string DocumentType = "TagCombinationList";
    private const string DocumentId = "list";
    private const string SourceSetting = "tagging.tagCombinationListSource";

    public TagCombinationListSourceSettings GetSourceSettings()
    {
        // With no stored source setting, the list is the manual one.
        return appSettings.GetSnapshotForGlobalScope().Get<TagCombinationListSourceSettings?>(SourceSetting) ?? TagCombinationListSourceSettings.Manual;
    }

    public async Task SetSourceSettingsAsync(TagCombinationListSourceSettings settings, CancellationToken cancellationToken)
    {
        using var updater = await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        // Committed before the file is read, because GetAsync takes the source from the settings.
        updater.Update(SourceSetting, settings);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);

        if (settings.SourceType == TagCombinationListSourceType.File)
        {
            // Reading the file checks it; an IOException or an invalid tag is only logged, so the
            // new source setting stays saved.
            try
            {
                await GetAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is IOException or InvalidTagNameException)
            {
                ApplicationLog.WriteError(e);
            }

            // Observers are notified on every switch to a file source, whether or not the read
            // succeeded and even when the file does not exist.
            fileUpdateCheckComplete.OnNext(new TagCombinationListFileUpdateCheckComplete(settings.SourceFilePath));
        }
    }

    public async Task<TagCombinationListDocument?> GetAsync(CancellationToken cancellationToken)
    {
        var source = GetSourceSettings();
        // A file source whose file does not exist falls through to the stored document instead of
        // failing.
        if (source.SourceType == TagCombinationListSourceType.File && File.Exists(source.SourceFilePath))
        {
            var text = await File.ReadAllTextAsync(source.SourceFilePath, cancellationToken).ConfigureAwait(false);
            // The parsed groups go through Create, which normalizes them and may throw
            // InvalidTagNameException. The file's last write time becomes the update time, and the
            // raw lines, trimmed and with blank lines dropped, replace the null that Create sets.
            return Create(text.ParseTagCombinationLists(), File.GetLastWriteTimeUtc(source.SourceFilePath)) with
            {
                UnparsedTagCombinations = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray()
            };
        }

        // Returns null when no list has been saved.
        return await documentDatabase.GetAsync<TagCombinationListDocument>(DocumentType, DocumentId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Stores the list: user names (an empty array for everyone) to tag combinations. Throws
    /// InvalidTagNameException for an invalid tag.
    /// </summary>
    public async Task<TagCombinationListDocument> SaveAsync(Dictionary<string[], string[]> tagCombinations, CancellationToken cancellationToken)
    {
        // The update time comes from TimeProvider, in UTC.
        var document = Create(tagCombinations, timeProvider.GetUtcNow().UtcDateTime);
        await documentDatabase.SaveAsync(DocumentType, DocumentId, document, cancellationToken).ConfigureAwait(false);
        return document;
    }

    public async Task<(string Hash, string[] TagCombinations)> GetAllTagCombinationsAsync(CancellationToken cancellationToken)
    {
        var document = await GetAsync(cancellationToken).ConfigureAwait(false);
        // Takes the combinations of every group regardless of its users; with no document the
        // result is an empty list.
        return WithHash(document?.UserTagCombinations.SelectMany(g => g.TagCombinations) ?? []);
    }

    public async Task<(string Hash, string[] TagCombinations)> GetUserTagCombinationsAsync(int userId, string username, CancellationToken cancellationToken)
    {
        return await GetUserTagCombinationsAsync(await GetAsync(cancellationToken).ConfigureAwait(false), userId, username, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The combinations for everyone and those of the groups the user is in.
    /// </summary>
    public Task<(string Hash, string[] TagCombinations)> GetUserTagCombinationsAsync(TagCombinationListDocument? document, int userId, string username, CancellationToken cancellationToken)
    {
        // A group with no users applies to everyone; user names are compared ignoring case.
        return Task.FromResult(WithHash(document?.UserTagCombinations
            .Where(g => g.Users.Length == 0 || g.Users.Contains(username, StringComparer.OrdinalIgnoreCase))
            .SelectMany(g => g.TagCombinations) ?? []));
    }

    private static TagCombinationListDocument Create(Dictionary<string[], string[]> tagCombinations, DateTime updatedUtcTime)
    {
        // Normalizes each combination and drops duplicates within a group; an exception from
        // Normalize aborts the whole save before anything is stored.
        var groups = tagCombinations.Select(kv => new UserTagCombinations(kv.Key, kv.Value.Select(Normalize).Distinct().ToArray())).ToArray();
        // Builds the text form: groups in dictionary order, with each user group preceded by a
        // header line. For example, users a and b with combination x give the lines "[a, b]" and
        // "x".
        var lines = groups.SelectMany(g => g.Users.Length == 0 ? g.TagCombinations : g.TagCombinations.Prepend($"[{string.Join(", ", g.Users)}]")).ToArray();
        return new TagCombinationListDocument(groups, lines, null, updatedUtcTime);
    }

    private static string Normalize(string tagCombination)
    {
        var tags = tagCombination.GetAllSingleTagsInSingleCasingFromTagCombination();
        // Reports the first invalid tag; a combination that yields no tags at all is reported
        // whole.
        var invalid = tags.FirstOrDefault(t => !TagUtil.IsValidTag(t)) ?? (tags.Length == 0 ? tagCombination : null);
        // The stored form is the extracted tags rejoined with ", ".
        return invalid != null ? throw new InvalidTagNameException(invalid) : string.Join(", ", tags);
    }

    private static (string Hash, string[] TagCombinations) WithHash(IEnumerable<string> tagCombinations)
    {
        var distinct = tagCombinations.Distinct().ToArray();
        // Duplicates are removed in first-seen order before hashing, and the hash covers the
        // newline-joined text, so reordering the combinations changes the hashed text.
        return (string.Join("\n", distinct).GetHashAsBase64String(), distinct);
    }
}
