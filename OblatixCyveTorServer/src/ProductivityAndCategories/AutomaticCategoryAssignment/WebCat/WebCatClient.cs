/*
 * Asks the WebCat service over HTTP for the category of an application name. SendAsync builds
 * every request from the current global settings, and GetCategoryAsync reads the "category" field
 * of the JSON answer.
 */
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;

/// <summary>
/// The WebCat categorisation service at the setting webCat.url, with the key webCat.apiKey (header
/// X-Api-Key): api/status, and api/categorize?application={name}, which answers {"category": …}.
/// </summary>
public class WebCatClient(GlobalAppSettings appSettings)
{
    /// <summary>
    /// One client is shared by all instances, and each request gets 30 seconds.
    /// </summary>
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    public async Task<string> GetCategoryAsync(string application, CancellationToken cancellationToken)
    {
        // Escaping keeps a name with spaces or & inside a single query value.
        using var response = await SendAsync($"api/categorize?application={Uri.EscapeDataString(application)}", cancellationToken).ConfigureAwait(false);
        // A non-success status throws HttpRequestException here.
        response.EnsureSuccessStatusCode();
        return (string)JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false))["category"]!;
    }

    public Task<HttpResponseMessage> SendAsync(string path, CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshotForGlobalScope();
        var url = snapshot.Get<string?>("webCat.url") ?? throw new InvalidOperationException("The address of the WebCat service (setting webCat.url) is not set.");
        var request = new HttpRequestMessage(HttpMethod.Get, $"{url.TrimEnd('/')}/{path}");
        request.Headers.Add("X-Api-Key", snapshot.Get<string?>("webCat.apiKey"));
        return HttpClient.SendAsync(request, cancellationToken);
    }
}
