/*
 * Tests the v2 tag combination list over HTTP. An administrator saves a global list together with
 * a per-user list, and an invalid tag is refused. A user reads back the merged list, which carries
 * an ETag for conditional requests. Only the administrator may ask for the full list. Every
 * request sends the v2 vendor media type.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class TagCombinationListTests(ServerFixture server)
{
    private const string MediaType = "application/vnd.cyvetor.v2+json";

    [Fact]
    public async Task ManualListIsSavedAndReadWithItsETagAndInvalidTagsAreRefused()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        await server.CreateUserAsync("vera", password: "Vera-Pass-5757");
        using var vera = await ClientAsync("vera", "Vera-Pass-5757");

        // The double space in "Project A,  Design" comes back as a single space, and vera's list
        // is the global entries followed by her own "Support".
        var saved = await PostAsync(admin, new
        {
            tagCombinations = new[] { "Project A,  Design", "Project B" },
            userTagCombinationLists = new[] { new { users = new[] { "vera" }, tagCombinations = new[] { "Support" } } }
        });
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
        // A tab inside a tag makes the whole post fail with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync(admin, new { tagCombinations = new[] { "Bad\ttag" } })).StatusCode);

        var list = await vera.GetAsync("api/tagCombinationList");
        Assert.Equal(["Project A, Design", "Project B", "Support"],
            JsonNode.Parse(await list.Content.ReadAsStringAsync())!["tagCombinations"]!.AsArray().Select(t => t!.GetValue<string>()));

        using var request = new HttpRequestMessage(HttpMethod.Get, "api/tagCombinationList");
        // Sending back the ETag of the unchanged list gets 304 Not Modified instead of the list.
        request.Headers.TryAddWithoutValidation("If-None-Match", list.Headers.ETag!.ToString());
        Assert.Equal(HttpStatusCode.NotModified, (await vera.SendAsync(request)).StatusCode);

        // getAll=true is refused for a regular user and allowed for the administrator.
        Assert.Equal(HttpStatusCode.Forbidden, (await vera.GetAsync("api/tagCombinationList?getAll=true")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/tagCombinationList?getAll=true")).StatusCode);
    }

    private async Task<HttpClient> ClientAsync(string username, string password)
    {
        var client = server.CreateClient();
        await server.LoginAsync(client, username, password);
        client.DefaultRequestHeaders.TryAddWithoutValidation("Accept", MediaType);
        return client;
    }

    /// <summary>
    /// The body is serialized by hand so that its content type is the vendor media type rather than
    /// plain application/json.
    /// </summary>
    private static Task<HttpResponseMessage> PostAsync(HttpClient client, object body) =>
        client.PostAsync("api/tagCombinationList", new StringContent(System.Text.Json.JsonSerializer.Serialize(body), new MediaTypeHeaderValue(MediaType)));
}
