using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;

namespace CyveTor.Server.Plugins.WebSource.DataAccess;

/// <summary>
/// Asks a web source (GET {url}?from=…&amp;to=…, clock times) for the activities of a span.
/// </summary>
public class DataAccessApi
{
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Throws with the reason when the URL does not answer web source data.
    /// </summary>
    public async Task TestConnection(string url, CancellationToken cancellationToken)
    {
        var now = DateTime.Now;
        _ = await GetDataAsync(url, now.AddHours(-1), now, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("The web source answered no data.");
    }

    public async Task<WebSourceData?> GetDataAsync(string url, DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        var separator = url.Contains('?') ? "&" : "?";
        var address = $"{url}{separator}from={Uri.EscapeDataString(from.ToString("s", CultureInfo.InvariantCulture))}&to={Uri.EscapeDataString(to.ToString("s", CultureInfo.InvariantCulture))}";
        using var response = await HttpClient.GetAsync(address, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<WebSourceData>(JsonOptions, cancellationToken).ConfigureAwait(false);
    }
}
