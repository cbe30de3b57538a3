using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// The screenshots of each user's device, one "Screenshots" document per user and device
/// ("{userId}/{environmentId}").
/// </summary>
public class ScreenshotsDatabase(DocumentDatabase documentDatabase)
{
    private const string DocumentType = "Screenshots";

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
