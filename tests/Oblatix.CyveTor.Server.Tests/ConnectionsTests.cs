/*
 * Drives the connection plugins end to end: what a new user is offered, a web source fed by a
 * local stub process, and a scoro connection that the admin configures, a user uses, and a sync
 * writes back to its stub. Both flows start the stub on a free port. They talk to the server
 * through ui-api/connections with PostAsync and through RequestAsync, and they call the stub
 * directly over HTTP to seed or read data. Each stub is killed in a finally block, and the scoro
 * test also removes its global configuration there so later tests see no connection left over.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Shared.AppSettings;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class ConnectionsTests(ServerFixture server)
{
    [Fact]
    public async Task TheLoadedPluginsOfferTheirConnectionsToTheUser()
    {
        await server.CreateUserAsync("cecilie", password: "Cecilie-Pass-1357");
        using var client = await server.SignInAsync("cecilie", "Cecilie-Pass-1357");

        // Single fails if a second connection type appears and returns the one type; its name,
        // icon and action type are joined into one string so one assertion checks all three.
        var type = Assert.Single((await ServerFixture.RequestAsync(client, "GetUserConnectionTypes", new { }))["connectionTypes"]!.AsArray())!;
        Assert.Equal("Web source|web-source.svg|Get", $"{type["name"]}|{type["iconName"]}|{type["action"]!["type"]}");
        Assert.StartsWith("ui-api/connections/webSource/settings/", type["action"]!["url"]!.GetValue<string>());
        // Onboarding lists only the web source, and the user has no saved connection yet.
        Assert.Equal("webSource", Assert.Single((await ServerFixture.RequestAsync(client, "GetConnectionsForOnboarding", new { }))["connections"]!.AsArray())!["id"]!.GetValue<string>());
        Assert.Empty((await ServerFixture.RequestAsync(client, "GetUserConnections", new { }))["connections"]!.AsArray());
        // The user also sees the scoro configuration entry, whose only action is its configure
        // link.
        var scoro = Assert.Single((await ServerFixture.RequestAsync(client, "GetConnectionConfigurations", new { }))["connections"]!.AsArray())!;
        Assert.Equal("Scoro|ui-api/connections/scoro/configure", $"{scoro["name"]}|{Assert.Single(scoro["actions"]!.AsArray())!["url"]}");
    }

    [Fact]
    public async Task AWebSourceIsSavedTestedReadIntoItsTimelinesDayRenamedAndDisconnected()
    {
        // The stub starts with one activity already in its feed.
        var port = ServerFixture.FreePort();
        var stub = await ServerFixture.StartStubAsync("websource/websource_server.py", port, "--activity", "Didrik planning", "Project D", "2027-04-06T09:00:00+00:00", "2027-04-06T10:30:00+00:00");
        try
        {
            var url = $"http://127.0.0.1:{port}/data";
            await server.CreateUserAsync("didrik", password: "Didrik-Pass-1357");
            using var client = await server.SignInAsync("didrik", "Didrik-Pass-1357");

            // d1 is a connection id chosen by the test; the same id is used for every later save,
            // rename and disconnect of this connection.
            var form = JsonNode.Parse(await client.GetStringAsync("ui-api/connections/webSource/settings/d1"))!;
            Assert.Equal("title|url", string.Join("|", form["fields"]!.AsArray().Select(f => f!["id"])));
            // An empty url is refused with an error model naming the url field; PostAsync still
            // succeeds, so the validation answer comes back with a success status.
            var missing = await PostAsync(client, "webSource/settings/d1", new { title = "Feed", url = "" });
            Assert.Equal("url", missing["errorModels"]![0]!["fieldId"]!.GetValue<string>());
            // The result of a connection test comes back as a url whose query holds type=Error or
            // type=Success.
            Assert.Contains("type=Error", (await PostAsync(client, "webSource/testConnection", new { url = "not a url" }))["url"]!.GetValue<string>());
            Assert.Contains("type=Success", (await PostAsync(client, "webSource/testConnection", new { url }))["url"]!.GetValue<string>());

            await PostAsync(client, "webSource/settings/d1", new { title = "Didrik's feed", url });
            Assert.Equal("Didrik's feed", Assert.Single((await ServerFixture.RequestAsync(client, "GetUserConnections", new { }))["connections"]!.AsArray())!["name"]!.GetValue<string>());
            // A second activity is posted straight to the stub after the connection was saved, so
            // the day search below must also show data added after saving.
            using var webSource = new HttpClient();
            (await webSource.PostAsync($"http://127.0.0.1:{port}/activities", new StringContent(
                """{"activities": [{"name": "Didrik review", "group": "Project D", "startTime": "2027-04-06T13:00:00+00:00", "endTime": "2027-04-06T14:00:00+00:00"}]}"""))).EnsureSuccessStatusCode();
            // Search answers items of several kinds; only the items whose itemType is Activity are
            // kept.
            var day = (await ServerFixture.RequestAsync(client, "Search", new { @params = new { from = "2027-04-06", to = "2027-04-06" } })).AsArray()
                .Where(i => i!["itemType"]!.GetValue<string>() == "Activity").ToArray();
            // Names are sorted before joining, so the order in which the server returns them does
            // not matter.
            Assert.Equal("Didrik planning,Didrik review", string.Join(",", day.Select(a => a!["name"]!.GetValue<string>()).Order()));
            Assert.All(day, a => Assert.Equal("CyveTor/WebSource", a!["timelineType"]!.GetValue<string>()));

            // A second user's web source shares the device.
            await server.CreateUserAsync("dorte", password: "Dorte-Pass-1357");
            using (var dorte = await server.SignInAsync("dorte", "Dorte-Pass-1357"))
            {
                await PostAsync(dorte, "webSource/settings/e1", new { title = "Dorte's feed", url });
                Assert.Equal(2, (await ServerFixture.RequestAsync(dorte, "Search", new { @params = new { from = "2027-04-06", to = "2027-04-06" } })).AsArray()
                    .Count(i => i!["itemType"]!.GetValue<string>() == "Activity"));
            }

            // Saving under the same id with a new title renames the connection; the first form
            // field, title, shows the new name.
            await PostAsync(client, "webSource/settings/d1", new { title = "Didrik's renamed feed", url });
            Assert.Equal("Didrik's renamed feed", JsonNode.Parse(await client.GetStringAsync("ui-api/connections/webSource/settings/d1"))!["fields"]![0]!["value"]!.GetValue<string>());
            // Disconnecting answers type Disconnect; afterwards the user has neither the
            // connection nor any timeline type left from it.
            Assert.Equal("Disconnect", (await PostAsync(client, "webSource/disconnect/d1", new { }))["type"]!.GetValue<string>());
            Assert.Empty((await ServerFixture.RequestAsync(client, "GetUserConnections", new { }))["connections"]!.AsArray());
            Assert.Empty((await ServerFixture.RequestAsync(client, "GetTypesAndDevices", new { }))["types"]!.AsArray());
        }
        finally
        {
            // Kill and Dispose end the stub process even when an assertion above threw.
            stub.Kill();
            stub.Dispose();
        }
    }

    [Fact]
    public async Task ScoroIsConfiguredOffersItsTasksAsTagsSyncsTaggedTimeAndIsDisconnectedAndRemoved()
    {
        var port = ServerFixture.FreePort();
        // The stub accepts company NORD with key nord-key, the same pair that ScoroAsync sends
        // with every call.
        var stub = await ServerFixture.StartStubAsync("scoro/scoro_server.py", port, "--company", "NORD", "--api-key", "nord-key");
        using var admin = await server.SignInAsync("Admin", ServerFixture.AdminPassword);
        try
        {
            // scoro.url is a global template: the doubled braces leave a literal {0}, which the
            // server fills with the subdomain, so subdomain nord gives the scoroUrl below.
            using (var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
            {
                updater.Update("scoro.url", $"http://127.0.0.1:{port}/{{0}}/api/v2/");
                await updater.CommitAsync();
            }

            var scoroUrl = $"http://127.0.0.1:{port}/nord/api/v2/";
            // Seeds the stub with a user, a project and an open task assigned to that user; the
            // ids it answers are later compared with the synced entry.
            var elofId = (await ScoroAsync(scoroUrl, "users/modify", new { username = "elof.s", password = "elof-scoro-pw" }))["id"]!.GetValue<int>();
            var projectId = (await ScoroAsync(scoroUrl, "projects/modify", new { project_name = "Harbour" }))["project_id"]!.GetValue<int>();
            var taskId = (await ScoroAsync(scoroUrl, "tasks/modify", new { event_name = "Quay design", project_id = projectId, is_completed = false, related_users = new[] { elofId } }))["event_id"]!.GetValue<int>();
            // A second open task assigned to a different user id must not become a tag combination
            // for this user.
            await ScoroAsync(scoroUrl, "tasks/modify", new { event_name = "Someone else's task", is_completed = false, related_users = new[] { elofId + 100 } });

            // The error url is query-encoded; unescaping it and turning '+' back into spaces lets
            // the message text be matched.
            var wrongKey = Uri.UnescapeDataString((await PostAsync(admin, "scoro/testconnection", new { apiKey = "wrong", companyAccountId = "NORD", subDomain = "nord" }))["url"]!.GetValue<string>()).Replace('+', ' ');
            Assert.Contains("type=Error", wrongKey);
            Assert.Contains("Invalid API key", wrongKey);
            var configuration = new { apiKey = "nord-key", companyAccountId = "NORD", subDomain = "nord" };
            Assert.Contains("type=Success", (await PostAsync(admin, "scoro/testconnection", configuration))["url"]!.GetValue<string>());
            // A good configuration is saved, and the answer points to the settings page.
            Assert.Equal("connections/configuration/scoro/settings", (await PostAsync(admin, "scoro/configure", configuration))["url"]!.GetValue<string>());

            await server.CreateUserAsync("elof", password: "Elof-Pass-1357");
            using var elof = await server.SignInAsync("elof", "Elof-Pass-1357");
            // A non-admin user may not configure the connection; PostAsJsonAsync is called
            // directly because PostAsync would throw on 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await elof.PostAsJsonAsync("ui-api/connections/scoro/configure", configuration)).StatusCode);
            // For that user the Scoro action url ends in userSettings, where each user enters
            // their own credentials.
            Assert.Equal("userSettings", Assert.Single((await ServerFixture.RequestAsync(elof, "GetUserConnectionTypes", new { }))["connectionTypes"]!.AsArray(),
                t => t!["name"]!.GetValue<string>() == "Scoro")!["action"]!["url"]!.GetValue<string>().Split('/')[^1]);
            await PostAsync(elof, "scoro/userSettings", new { username = "elof.s", password = "elof-scoro-pw" });
            // The saved connection describes itself with the external username.
            Assert.Equal("elof.s", Assert.Single((await ServerFixture.RequestAsync(elof, "GetUserConnections", new { }))["connections"]!.AsArray())!["description"]!.GetValue<string>());

            await server.CreateUserAsync("fritjof", password: "Fritjof-Pass-1357");
            using var fritjof = await server.SignInAsync("fritjof", "Fritjof-Pass-1357");
            // A second user who gives the same credentials gets an Error answer, while the first
            // user saving them again does not.
            Assert.Equal("Error", (await PostAsync(fritjof, "scoro/userSettings", new { username = "elof.s", password = "elof-scoro-pw" }))["type"]!.GetValue<string>());
            Assert.NotEqual("Error", (await PostAsync(elof, "scoro/userSettings", new { username = "elof.s", password = "elof-scoro-pw" }))["type"]?.GetValue<string>());

            // The with expression copies the valid settings with startingTags changed, and a tab
            // inside a tag is refused with an error model on that field.
            var settings = new { startingTags = "Scoro", showResolved = false, resolvedWithinDays = (int?)null, assigned = true, syncToScoro = true };
            Assert.Equal("startingTags", (await PostAsync(admin, "scoro/settings", settings with { startingTags = "Scoro, Bad\ttag" }))["errorModels"]![0]!["fieldId"]!.GetValue<string>());
            await PostAsync(admin, "scoro/settings", settings);
            JsonNode tags = new JsonObject();
            // Polls up to 50 times, 100 ms apart (about five seconds), until the user's tag list
            // has a combination; tags starts as an empty object, so the condition holds on the
            // first pass.
            for (var i = 0; i < 50 && tags["tagCombinations"]?.AsArray().Count is null or 0; i++)
            {
                await Task.Delay(100);
                using var request = new HttpRequestMessage(HttpMethod.Get, "api/availabletagcombinationlist");
                request.Headers.Accept.ParseAdd("application/vnd.cyvetor.v3+json");
                tags = JsonNode.Parse(await (await elof.SendAsync(request)).Content.ReadAsStringAsync())!;
            }

            // The single combination is the starting tag, then the project, then the task; the
            // other user's task is absent.
            Assert.Equal("Scoro, Harbour, Quay design", string.Join(", ", Assert.Single(tags["tagCombinations"]!.AsArray())!["tags"]!.AsArray().Select(t => t!.GetValue<string>())));

            // The interval ends five seconds ago and runs 30 minutes back, but never starts before
            // local midnight converted to UTC; for example, an end ten minutes after that midnight
            // gives a start at midnight.
            var end = DateTime.UtcNow.AddSeconds(-5);
            var start = end.AddMinutes(-30) < DateTime.Today.ToUniversalTime() ? DateTime.Today.ToUniversalTime() : end.AddMinutes(-30);
            // Tags the interval with the task's combination and the notes Bollards, which the sync
            // must carry over as the entry description.
            await ServerFixture.RequestAsync(elof, "SearchTagSelectedAs", new
            {
                timeIntervals = new[] { new { start = start.ToString("yyyy-MM-ddTHH:mm:ss+00:00"), end = end.ToString("yyyy-MM-ddTHH:mm:ss+00:00") } },
                tagCombination = "Scoro, Harbour, Quay design", isBillable = false, notes = "Bollards", tagMode = "Overwrite"
            });
            // Quick saves each start the sync over (a save while the tasks are still read answers an
            // error after saving); one sync at a time gives the activity one entry.
            for (var i = 0; i < 5; i++)
            {
                await admin.PostAsJsonAsync("ui-api/connections/scoro/settings", settings);
            }

            // Polls the stub for up to about five seconds for the first time entry, then waits one
            // more second and reads again, so that Assert.Single would catch a second entry from
            // overlapping syncs.
            JsonArray entries = [];
            for (var i = 0; i < 50 && entries.Count == 0; i++)
            {
                await Task.Delay(100);
                entries = (await ScoroAsync(scoroUrl, "timeEntries/list", null, HttpMethod.Get)).AsArray();
            }

            await Task.Delay(1000);
            entries = (await ScoroAsync(scoroUrl, "timeEntries/list", null, HttpMethod.Get)).AsArray();

            var entry = Assert.Single(entries)!;
            // The entry must point at the task and the external user, carry the notes, and start
            // at the tagged start in UTC seconds.
            Assert.Equal($"{taskId}|{elofId}|Bollards|{start:yyyy-MM-ddTHH:mm:ss}+00:00", $"{entry["event_id"]}|{entry["user_id"]}|{entry["description"]}|{entry["start_datetime"]}");

            // Disconnecting answers RemoveAllPluginData and leaves the user with no connection.
            Assert.Equal("RemoveAllPluginData", (await PostAsync(elof, "scoro/disconnect", new { }))["type"]!.GetValue<string>());
            Assert.Empty((await ServerFixture.RequestAsync(elof, "GetUserConnections", new { }))["connections"]!.AsArray());
        }
        finally
        {
            // These steps run even after a failure: once the global configuration is removed, the
            // settings page points back to the configuration list, so later tests start without
            // it.
            Assert.Equal("RemoveAllPluginData", (await PostAsync(admin, "scoro/removeConfiguration", new { }))["type"]!.GetValue<string>());
            Assert.Equal("connections/configuration", (await admin.GetFromJsonAsync<JsonNode>("ui-api/connections/scoro/settings"))!["url"]!.GetValue<string>());
            stub.Kill();
            stub.Dispose();
        }
    }

    /// <summary>
    /// A call to the Scoro stand-in with its company and key: an item to keep, or a list.
    /// </summary>
    private static async Task<JsonNode> ScoroAsync(string scoroUrl, string path, object? item, HttpMethod? method = null)
    {
        using var scoro = new HttpClient();
        // Posts by default; every body wraps the item with the company id and key the stub was
        // started with, and only the data property of the answer is returned.
        using var request = new HttpRequestMessage(method ?? HttpMethod.Post, scoroUrl + path)
        {
            Content = JsonContent.Create(new { company_account_id = "NORD", apiKey = "nord-key", request = item })
        };
        return JsonNode.Parse(await (await scoro.SendAsync(request)).Content.ReadAsStringAsync())!["data"]!;
    }

    private static async Task<JsonNode> PostAsync(HttpClient client, string action, object form)
    {
        // EnsureSuccessStatusCode throws on any answer outside 2xx, so refusals are tested with
        // raw client calls instead.
        var response = await client.PostAsJsonAsync($"ui-api/connections/{action}", form);
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }
}
