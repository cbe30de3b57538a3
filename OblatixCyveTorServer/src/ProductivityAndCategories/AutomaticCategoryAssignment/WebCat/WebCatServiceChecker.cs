using System.Net;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat;

/// <summary>
/// Why the WebCat service cannot be used (not set, not reached, the key refused, or the last
/// categorisation's error), or null when it can.
/// </summary>
public class WebCatServiceChecker(WebCatClient webCatClient, WebCatServiceStatus webCatServiceStatus)
{
    public async Task<string?> CheckAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var response = await webCatClient.SendAsync("api/status", cancellationToken).ConfigureAwait(false);
            return response.StatusCode == HttpStatusCode.Unauthorized ? "The WebCat service refused the API key (setting webCat.apiKey)."
                : !response.IsSuccessStatusCode ? $"The WebCat service answered {(int)response.StatusCode}."
                : webCatServiceStatus.Error;
        }
        catch (Exception e) when (e is InvalidOperationException or HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            return e.Message;
        }
    }
}
