/*
 * Checks the v3 client API through an HttpClient that ServerFixture has logged in and that asks
 * for the vendor v3 media type on every request. Two tests read a resource, take the version tag
 * the server sent, and send it back in If-None-Match to get 304 Not Modified. The third test posts
 * a client state and reads it straight from the server's ClientStateContainer instead of over
 * HTTP.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Oblatix.CyveTor.Server.ClientStates;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class ApiV3Tests(ServerFixture server)
{
    /// <summary>
    /// Sent as Accept by ClientAsync and as the content type of the posted JSON, so every request
    /// in this class uses the v3 format.
    /// </summary>
    public const string MediaType = "application/vnd.cyvetor.v3+json";

    [Fact]
    public async Task ClientSettingsAnswer304ForTheirETag()
    {
        using var client = await ClientAsync();

        var response = await client.GetAsync("api/clientsettings");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("\"Settings\":{}", await response.Content.ReadAsStringAsync());
        // Client settings carry their version tag in this custom header, not in the standard ETag
        // header; Single fails the test if the header is missing or repeated.
        var etag = response.Headers.GetValues("CyveTor-Env-ClientSettings-ETag").Single();

        using var request = new HttpRequestMessage(HttpMethod.Get, "api/clientsettings");
        request.Headers.TryAddWithoutValidation("If-None-Match", etag);
        Assert.Equal(HttpStatusCode.NotModified, (await client.SendAsync(request)).StatusCode);
    }

    [Fact]
    public async Task ClientStateIsKeptForTheUsersDevice()
    {
        var user = await server.CreateUserAsync("lena", password: "Lena-Pass-3131");
        using var client = await ClientAsync("lena", "Lena-Pass-3131");
        // The state is stored under the user and this environment id, which is why the lookup
        // below passes the same id.
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "lena-laptop");

        var response = await client.PostAsync("api/clientState", JsonContent.Create(
            new { stopwatchState = new { startTime = "2026-12-13T08:00:00Z", tags = "Project A", notes = "design" } },
            new MediaTypeHeaderValue(MediaType)));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        // A null state here would mean nothing was stored for that user and device, and the
        // null-forgiving access then throws.
        var state = server.Resolve<ClientStateContainer>().Get(user.UserId, "lena-laptop");
        Assert.Equal(("Project A", "design"), (state!.StopwatchState.Tags, state.StopwatchState.Notes));
    }

    [Fact]
    public async Task AvailableTagCombinationsAnswerTheirListAndETag()
    {
        using var client = await ClientAsync();

        // The first request asks with refresh=true; the second request, without it, must still
        // match the tag from the first.
        var response = await client.GetAsync("api/availabletagcombinationlist?refresh=true");
        Assert.Contains("\"tagCombinations\":[]", await response.Content.ReadAsStringAsync());

        using var request = new HttpRequestMessage(HttpMethod.Get, "api/availabletagcombinationlist");
        // Unlike client settings above, this list answers with the standard ETag header.
        request.Headers.TryAddWithoutValidation("If-None-Match", response.Headers.ETag!.ToString());
        Assert.Equal(HttpStatusCode.NotModified, (await client.SendAsync(request)).StatusCode);
    }

    /// <summary>
    /// Logs in first and only then sets Accept, so the login request itself goes without the v3
    /// media type; the fixture admin is the default user.
    /// </summary>
    private async Task<HttpClient> ClientAsync(string username = "admin", string password = ServerFixture.AdminPassword)
    {
        var client = server.CreateClient();
        await server.LoginAsync(client, username, password);
        client.DefaultRequestHeaders.TryAddWithoutValidation("Accept", MediaType);
        return client;
    }
}
