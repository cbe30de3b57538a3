/*
 * Tests the v3 timeline and environment API end to end. It covers creating, listing, reading and
 * deleting timelines; appending changes against the expected last change id; owner-only writes and
 * locking; property updates guarded by a timestamp; and moving timelines to a replacing
 * environment. One test also reads appended activities through ActivityTimeTimelineReader.
 * DeviceClientAsync gives each test a fresh signed-in user whose client sends the v3 Accept type
 * and an environment header. PostAsync serialises anonymous objects with System.Text.Json, and
 * ReadAsync requires 200 before parsing.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class TimelineTests(ServerFixture server)
{
    [Fact]
    public async Task TimelinesAreCreatedListedReadAndDeleted()
    {
        using var client = await DeviceClientAsync("nina", "nina-laptop");

        Assert.Equal(HttpStatusCode.OK, (await PostAsync(client, "api/timelines", new { timelineKey = "nina-apps", name = "Apps", schema = new { name = "Application" } })).StatusCode);
        // Reusing an existing timelineKey is refused with 409.
        Assert.Equal(HttpStatusCode.Conflict, (await PostAsync(client, "api/timelines", new { timelineKey = "nina-apps", name = "Apps", schema = new { name = "Application" } })).StatusCode);
        // A body that asks to republish but carries no schema is rejected with 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await PostAsync(client, "api/timelines", new { timelineKey = "nina-apps", name = "Apps", republish = true })).StatusCode);
        // A schema whose baseName the server does not know is rejected with 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await PostAsync(client, "api/timelines", new { timelineKey = "nina-x", name = "X", schema = new { name = "X", baseName = "Unknown" } })).StatusCode);
        // A Tag schema sent without a key is flagged as the server tag timeline.
        var tag = await ReadAsync(await PostAsync(client, "api/timelines", new { name = "Tags", schema = new { name = "Tag" } }));
        Assert.True(tag["isServerTagTimeline"]!.GetValue<bool>());
        Assert.Equal(HttpStatusCode.OK, (await PostAsync(client, "api/timelines", new { name = "AutoTags", schema = new { name = "AutoTag" } })).StatusCode);

        var list = await ReadAsync(await client.GetAsync("api/timelines?ownedOnly=true"));
        // Tag and AutoTag timelines get keys built from the user's numeric id. The keys are sorted
        // before comparing, so the server's listing order does not matter.
        Assert.Equal(["nina-apps", $"ServerAutoTag-{await UserIdAsync("nina")}", $"ServerTag-{await UserIdAsync("nina")}"],
            list["timelines"]!.AsArray().Select(t => t!["timelineKey"]!.GetValue<string>()).Order());

        var timeline = await ReadAsync(await client.GetAsync("api/timelines/nina-apps"));
        // The environment id comes from the CyveTor-Env-EnvironmentId header sent when the
        // timeline was created.
        Assert.Equal("nina-laptop", timeline["environmentId"]!.GetValue<string>());

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync("api/timelines/nina-apps")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/timelines/nina-apps")).StatusCode);
    }

    [Fact]
    public async Task ChangesAreAppendedAfterTheExpectedChangeAndReadAfterAChangeId()
    {
        using var client = await DeviceClientAsync("otto", "otto-pc");
        await PostAsync(client, "api/timelines", new { timelineKey = "otto-apps", name = "Apps", schema = new { name = "Application" } });

        // A null expected id is accepted while the timeline has no changes, and the response
        // returns the new last change id.
        var first = await ReadAsync(await PostChangesAsync(client, "otto-apps", null, Activity("a1", 8)));
        var firstId = first["lastChangeId"]!.GetValue<string>();
        // Once a change exists, a null expected id no longer matches the last change, so the
        // append is refused with 409.
        Assert.Equal(HttpStatusCode.Conflict, (await PostChangesAsync(client, "otto-apps", null, Activity("a2", 9))).StatusCode);
        await PostChangesAsync(client, "otto-apps", firstId, Activity("a2", 9));

        // afterChangeId returns only the changes after that id; without it, both changes come
        // back.
        var newer = await ReadAsync(await client.GetAsync($"api/timelines/otto-apps/changes?afterChangeId={firstId}"));
        Assert.Equal(["a2"], newer["changes"]!.AsArray().Select(c => c!["entityId"]!.GetValue<string>()));
        Assert.Equal(2, (await ReadAsync(await client.GetAsync("api/timelines/otto-apps/changes")))["changes"]!.AsArray().Count);
    }

    [Fact]
    public async Task ActivitiesSentInChangesAreReadByTheReportQuery()
    {
        using var client = await DeviceClientAsync("paul", "paul-pc");
        await PostAsync(client, "api/timelines", new { timelineKey = "paul-apps", name = "Apps", schema = new { name = "Application" } });
        // The third change only sets a name and has no start or end.
        await PostChangesAsync(client, "paul-apps", null, Activity("a1", 8), Activity("a2", 10), new { entityId = "g1", values = new { name = "Editors" } });

        // The query covers the single day 2026-12-13 and selects timelines by key through the
        // predicate.
        var report = await server.Resolve<ActivityTimeTimelineReader>().GetAsync(
            new ActivityTimeTimelineQuery(new DateOnly(2026, 12, 13), new DateOnly(2026, 12, 13), t => t.TimelineKey == "paul-apps"));

        var timeline = Assert.Single(report);
        // Only the two timed activities are listed, and g1 is not.
        Assert.Equal(["a1", "a2"], timeline.ActivityTimes.Select(a => a.EntityId));
        // The later activity starts at 10:00 and runs 45 minutes, so the last end is 10:45. The
        // comparison uses the clock time held in each offset value.
        Assert.Equal((new DateTime(2026, 12, 13, 8, 0, 0), new DateTime(2026, 12, 13, 10, 45, 0)),
            (timeline.FirstActivityStartTime.DateTime, timeline.LastActivityEndTime.DateTime));
    }

    [Fact]
    public async Task OnlyTheOwnerAppendsAndALockedTimelineRefusesChanges()
    {
        using var owner = await DeviceClientAsync("rita", "rita-pc");
        using var other = await DeviceClientAsync("sam", "sam-pc");
        await PostAsync(owner, "api/timelines", new { timelineKey = "rita-apps", name = "Apps", schema = new { name = "Application" } });

        // A different user cannot append to another user's timeline and gets 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await PostChangesAsync(other, "rita-apps", null, Activity("a1", 8))).StatusCode);

        // While this lock is held, even the owner's append is refused. Disposing the handle at the
        // end of the block releases the lock.
        using (await server.Resolve<TimelineLockService>().LockTimelineForUpdateAsync("rita-apps", TimeSpan.FromSeconds(1)))
        {
            var locked = await PostChangesAsync(owner, "rita-apps", null, Activity("a1", 8));
            Assert.Equal(HttpStatusCode.Conflict, locked.StatusCode);
            Assert.Equal("Changes for timeline are already being processed.", await locked.Content.ReadAsStringAsync());
        }
    }

    [Fact]
    public async Task PropertiesAreSetAndDeletedAgainstTheCurrentTimestamp()
    {
        using var client = await DeviceClientAsync("tina", "tina-pc");
        var created = await ReadAsync(await PostAsync(client, "api/timelines",
            new { timelineKey = "tina-apps", name = "Apps", schema = new { name = "Application" }, properties = new[] { new { name = "color", value = "red", valueHash = "h1" } } }));
        // The timestamp from creation must be sent with the next property update.
        var timestamp = created["timestamp"]!.GetValue<string>();

        var updated = await ReadAsync(await PostAsync(client, "api/timelines/tina-apps/properties", new
        {
            timestamp,
            properties = new object[] { new { name = "color", action = "delete" }, new { name = "icon", value = "star", valueHash = "h2" } }
        }));
        // The delete action removes color, and icon is added, so icon is the only property left.
        Assert.Equal(["icon"], updated["properties"]!.AsArray().Select(p => p!["name"]!.GetValue<string>()));

        // Sending the same timestamp again fails because the previous update moved it on. The
        // answer is 409 with InvalidTimestamp in the body.
        var stale = await PostAsync(client, "api/timelines/tina-apps/properties", new { timestamp, properties = new[] { new { name = "x", value = "y" } } });
        Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
        Assert.Contains("InvalidTimestamp", await stale.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task EnvironmentsAreListedReadAndReplacedWithTheirTimelines()
    {
        using var oldDevice = await DeviceClientAsync("uma", "uma-old");
        await PostAsync(oldDevice, "api/timelines", new { timelineKey = "uma-apps", name = "Apps", schema = new { name = "Application" } });

        var environments = await ReadAsync(await oldDevice.GetAsync("api/environments?ownedOnly=true"));
        Assert.Equal(["uma-old"], environments["environments"]!.AsArray().Select(e => e!["environmentId"]!.GetValue<string>()));
        Assert.Equal("uma-old", (await ReadAsync(await oldDevice.GetAsync("api/environments/uma-old")))["environmentId"]!.GetValue<string>());
        Assert.Equal(HttpStatusCode.NotFound, (await oldDevice.GetAsync("api/environments/no-such-device")).StatusCode);

        // The client is built by hand because DeviceClientAsync would create the user a second
        // time. The password follows that helper's pattern.
        using var newDevice = server.CreateClient();
        await server.LoginAsync(newDevice, "uma", "uma-Pass-2468");
        newDevice.DefaultRequestHeaders.TryAddWithoutValidation("Accept", ApiV3Tests.MediaType);
        newDevice.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "uma-new");
        // replaceEnvironmentId hands the old environment's timelines to the environment named in
        // this client's header, as the read of uma-apps below confirms.
        var replaced = await ReadAsync(await PostAsync(newDevice, "api/environments", new { replaceEnvironmentId = "uma-old" }));

        Assert.Equal("uma-new", replaced["environmentId"]!.GetValue<string>());
        Assert.Equal("uma-new", (await ReadAsync(await newDevice.GetAsync("api/timelines/uma-apps")))["environmentId"]!.GetValue<string>());
    }

    /// <summary>
    /// Creates the user with a password derived from the name, signs in, and sets the v3 Accept
    /// type and device header used by every request.
    /// </summary>
    private async Task<HttpClient> DeviceClientAsync(string username, string environmentId)
    {
        await server.CreateUserAsync(username, password: $"{username}-Pass-2468");
        var client = server.CreateClient();
        await server.LoginAsync(client, username, $"{username}-Pass-2468");
        client.DefaultRequestHeaders.TryAddWithoutValidation("Accept", ApiV3Tests.MediaType);
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", environmentId);
        return client;
    }

    /// <summary>
    /// Finds the numeric id by scanning every user for the exact username.
    /// </summary>
    private async Task<int> UserIdAsync(string username) =>
        (await server.Resolve<Shared.Users.IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single(u => u.Username == username).UserId;

    /// <summary>
    /// Builds a 45-minute Editor activity on 2026-12-13, starting at the given UTC hour.
    /// </summary>
    private static object Activity(string entityId, int hour) =>
        new { entityId, values = new { start = $"2026-12-13T{hour:00}:00:00Z", end = $"2026-12-13T{hour:00}:45:00Z", name = "Editor" } };

    /// <summary>
    /// A null expectedLastChangeId is still written as a JSON null, because System.Text.Json writes
    /// null properties by default.
    /// </summary>
    private static Task<HttpResponseMessage> PostChangesAsync(HttpClient client, string timelineKey, string? expectedLastChangeId, params object[] changes) =>
        PostAsync(client, $"api/timelines/{timelineKey}/changes", new { expectedLastChangeId, schema = new { name = "Application" }, changes });

    private static Task<HttpResponseMessage> PostAsync(HttpClient client, string path, object body) =>
        client.PostAsync(path, new StringContent(System.Text.Json.JsonSerializer.Serialize(body), new MediaTypeHeaderValue(ApiV3Tests.MediaType)));

    /// <summary>
    /// Checks the status before parsing, so a failed request reports its status rather than a JSON
    /// error.
    /// </summary>
    private static async Task<JsonNode> ReadAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }
}
