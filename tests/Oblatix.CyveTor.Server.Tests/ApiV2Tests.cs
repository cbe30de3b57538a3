/*
 * Tests for the v2 API, which reads and writes JSON under a vendor media type. ClientAsync signs
 * in and asks for that type through Accept, and Json sends request bodies with it as the content
 * type. PublishAsync registers an activity timeline for a device, starting at update key "k0". The
 * tests then list, rename and delete published timelines, check ownership conflicts, follow the
 * update-key chain for activity uploads into timeline changes, and store client state for each
 * device.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Shared.Timelines;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class ApiV2Tests(ServerFixture server)
{
    private const string MediaType = "application/vnd.cyvetor.v2+json";

    [Fact]
    public async Task PublishedDeviceTimelineIsListedReadRenamedAndDeleted()
    {
        // Each request body uses the vendor media type through Json, and the client asks for it in
        // replies.
        using var client = await ClientAsync("admin", ServerFixture.AdminPassword);

        Assert.Equal(HttpStatusCode.OK, (await PublishAsync(client, "v2-docs", "DocumentActivity", "v2-desk")).StatusCode);
        // An unknown generic type name is refused with 422.
        Assert.Equal((HttpStatusCode) 422, (await PublishAsync(client, "v2-bad", "FooActivity", "v2-desk")).StatusCode);
        // Publishing the existing key again with a different generic type is also refused with
        // 422.
        Assert.Equal((HttpStatusCode) 422, (await PublishAsync(client, "v2-docs", "FooActivity", "v2-desk")).StatusCode);

        // The timelineKey query narrows the list to one entry, which gives the id used in the URLs
        // below.
        var list = JsonNode.Parse(await client.GetStringAsync("api/timelines?timelineKey=v2-docs"))!["timelines"]!.AsArray();
        var timelineId = list.Single()!["timelineId"]!.GetValue<string>();

        // PATCH changes only the device display name; the key stays the same, as the next check
        // shows.
        var rename = await client.PatchAsync($"api/timelines/{timelineId}", Json(new { updateDeviceDisplayName = "Desk PC" }));
        Assert.Equal(HttpStatusCode.OK, rename.StatusCode);
        var timeline = JsonNode.Parse(await client.GetStringAsync($"api/timelines/{timelineId}"))!;
        Assert.Equal(("v2-docs", "Desk PC"), (timeline["timelineKey"]!.GetValue<string>(), timeline["deviceName"]!.GetValue<string>()));

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/timelines/{timelineId}")).StatusCode);
        // Once deleted, the timeline id answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/timelines/{timelineId}")).StatusCode);
    }

    [Fact]
    public async Task PublishingAnotherUsersTimelineKeyIsAConflict()
    {
        await server.CreateUserAsync("oskar", password: "Oskar-Pass-4242");
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        using var oskar = await ClientAsync("oskar", "Oskar-Pass-4242");

        Assert.Equal(HttpStatusCode.OK, (await PublishAsync(admin, "v2-taken", "ApplicationActivity", "v2-admin-pc")).StatusCode);
        // The key belongs to the admin's timeline, so another user publishing it gets Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await PublishAsync(oskar, "v2-taken", "ApplicationActivity", "v2-oskar-pc")).StatusCode);
    }

    [Fact]
    public async Task ActivityUploadsNeedTheCurrentUpdateKeyAndBecomeChanges()
    {
        using var client = await ClientAsync("admin", ServerFixture.AdminPassword);
        await PublishAsync(client, "v2-apps", "ApplicationActivity", "v2-laptop");
        var timelineId = JsonNode.Parse(await client.GetStringAsync("api/timelines?timelineKey=v2-apps"))!["timelines"]![0]!["timelineId"]!.GetValue<string>();
        var url = $"api/timelines/{timelineId}/activityUpdates";
        // The activity endpoint starts at the "k0" key that PublishAsync sent in updateState.
        Assert.Equal("k0", JsonNode.Parse(await client.GetStringAsync(url))!["updateKey"]!.GetValue<string>());

        // Each upload names the key it expects to replace and the key to move to, so uploads form
        // a chain.
        var upload = await client.PostAsync(url, Json(new
        {
            timelineKey = "v2-apps", currentUpdateKey = "k0", newUpdateKey = "k1",
            activities = new object[]
            {
                new { id = 1, values = new { start = "2026-12-13T09:00:00Z", end = "2026-12-13T09:30:00Z", name = "Editor" } },
                new { id = 2, values = new { start = "2026-12-13T09:30:00Z", end = "2026-12-13T10:00:00Z", name = "Browser" } }
            }
        }));
        Assert.Equal("k1", JsonNode.Parse(await upload.Content.ReadAsStringAsync())!["updateKey"]!.GetValue<string>());
        // This upload still names "k0" after the key has moved to "k1", so it is refused with
        // Conflict.
        var stale = await client.PostAsync(url, Json(new { timelineKey = "v2-apps", currentUpdateKey = "k0", newUpdateKey = "k2", activities = new[] { new { id = 1, isDeleted = true } } }));
        Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
        await client.PostAsync(url, Json(new { timelineKey = "v2-apps", currentUpdateKey = "k1", newUpdateKey = "k2", activities = new[] { new { id = 2, isDeleted = true } } }));

        // Only the accepted uploads show up: two sets from the first upload and one delete from
        // the third.
        var changes = (await server.Resolve<ITimelineService>().GetNewPublicChangesAsync("v2-apps", null, 10, CancellationToken.None)).Changes;
        Assert.Equal([ChangeAction.Set, ChangeAction.Set, ChangeAction.Delete], changes.Select(c => c.Action));
        // The delete hits the same entity as the second set, so activity id 2 maps to one entity
        // across uploads.
        Assert.Equal(changes[1].EntityId, changes[2].EntityId);
    }

    [Fact]
    public async Task ClientStateIsKeptForTheDeviceItNames()
    {
        var user = await server.CreateUserAsync("greta", password: "Greta-Pass-2727");
        using var client = await ClientAsync("greta", "Greta-Pass-2727");

        // The state is keyed by the environmentId sent in the body, not by a header.
        var response = await client.PutAsync("api/clientState", Json(new
        {
            stopwatchState = new { startTime = "2026-12-13T08:00:00Z", tags = "Project B", notes = "review" },
            clientEnvironment = new { environmentId = "greta-pc" }
        }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The container is read for this user and "greta-pc", which shows the stopwatch tags were
        // stored under that pair.
        Assert.Equal("Project B", server.Resolve<ClientStateContainer>().Get(user.UserId, "greta-pc")!.StopwatchState.Tags);
    }

    private static Task<HttpResponseMessage> PublishAsync(HttpClient client, string timelineKey, string genericTypeName, string environmentId)
    {
        // The timeline name repeats the key, and the device name is the upper-cased environment
        // id, e.g. "v2-desk" becomes "V2-DESK".
        return client.PostAsync("api/timelines", Json(new
        {
            timelineKey, name = timelineKey,
            timelineType = new { typeName = "ActivityTimeline", genericTypeName },
            updateState = new { updateKey = "k0" },
            clientEnvironment = new { environmentId, deviceName = environmentId.ToUpperInvariant() }
        }));
    }

    private static JsonContent Json(object value) => JsonContent.Create(value, new MediaTypeHeaderValue(MediaType));

    private async Task<HttpClient> ClientAsync(string username, string password)
    {
        var client = server.CreateClient();
        await server.LoginAsync(client, username, password);
        // Sets the vendor type as the Accept header without header validation.
        client.DefaultRequestHeaders.TryAddWithoutValidation("Accept", MediaType);
        return client;
    }
}
