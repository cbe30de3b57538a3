using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Screenshots.Storage;

namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// The screenshots of each user's device, one "Screenshots" document per user and device
/// ("{userId}/{environmentId}") naming the storage (folder) its files lie in; a device without one
/// keeps them in the folder named after it.
/// </summary>
public class ScreenshotsDatabase(DocumentDatabase documentDatabase, ScreenshotStorageService screenshotStorageService)
{
    private const string DocumentType = "Screenshots";

    /// <summary>
    /// The device's screenshots, or null when it has none.
    /// </summary>
    public async Task<ScreenshotsDocument?> GetAsync(string userId, string? environmentId, CancellationToken cancellationToken)
    {
        if (environmentId == null)
        {
            return null;
        }

        var document = await documentDatabase.GetAsync<ScreenshotsDocument>(DocumentType, Key(userId, environmentId), cancellationToken).ConfigureAwait(false);
        return document ?? (Directory.Exists(screenshotStorageService.GetFolder(int.Parse(userId), environmentId)) ? new ScreenshotsDocument(environmentId, environmentId) : null);
    }

    /// <summary>
    /// Moves the screenshots of a device that was replaced to the device that replaces it.
    /// </summary>
    public async Task ReplaceEnvironmentAsync(string userId, string oldEnvironmentId, string newEnvironmentId, CancellationToken cancellationToken = default)
    {
        var document = await documentDatabase.GetAsync<JObject>(DocumentType, Key(userId, oldEnvironmentId), cancellationToken).ConfigureAwait(false);
        if (document == null || oldEnvironmentId == newEnvironmentId)
        {
            return;
        }

        await documentDatabase.SaveAsync(DocumentType, Key(userId, newEnvironmentId), document, cancellationToken).ConfigureAwait(false);
        await documentDatabase.DeleteAsync(DocumentType, Key(userId, oldEnvironmentId), cancellationToken).ConfigureAwait(false);
    }

    private static string Key(string userId, string environmentId) => $"{userId}/{environmentId}";
}

public record ScreenshotsDocument(string EnvironmentId, string StorageId);
