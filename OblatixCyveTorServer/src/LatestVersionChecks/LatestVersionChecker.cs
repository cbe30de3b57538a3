using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server.LatestVersionChecks;

/// <summary>
/// The latest version of the product that the update-check server (setting versionCheck.url)
/// names in its answer {"version": "1.2.3"}; null until a check succeeds, and without the setting.
/// </summary>
public class LatestVersionChecker(GlobalAppSettings appSettings)
{
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    public Version? LatestVersion { get; private set; }

    public async Task CheckAsync(CancellationToken cancellationToken)
    {
        var url = appSettings.GetSnapshot().Get<string?>("versionCheck.url");
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        try
        {
            var answer = JObject.Parse(await HttpClient.GetStringAsync(url, cancellationToken).ConfigureAwait(false));
            if (Version.TryParse((string?) answer["version"], out var version))
            {
                LatestVersion = version;
            }
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or Newtonsoft.Json.JsonException && !cancellationToken.IsCancellationRequested)
        {
            ApplicationLog.WriteError($"Version check at '{url}' failed: {e.Message}");
        }
    }
}
