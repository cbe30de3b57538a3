using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class ConnectionsTests(ServerFixture server)
{
    [Fact]
    public async Task TheLoadedWebSourcePluginOffersItsConnectionToTheUser()
    {
        await server.CreateUserAsync("cecilie", password: "Cecilie-Pass-1357");
        using var client = await server.SignInAsync("cecilie", "Cecilie-Pass-1357");

        var type = Assert.Single((await ServerFixture.RequestAsync(client, "GetUserConnectionTypes", new { }))["connectionTypes"]!.AsArray())!;
        Assert.Equal("Web source|web-source.svg|Get", $"{type["name"]}|{type["iconName"]}|{type["action"]!["type"]}");
        Assert.StartsWith("ui-api/connections/webSource/settings/", type["action"]!["url"]!.GetValue<string>());
        Assert.Equal("webSource", Assert.Single((await ServerFixture.RequestAsync(client, "GetConnectionsForOnboarding", new { }))["connections"]!.AsArray())!["id"]!.GetValue<string>());
        Assert.Empty((await ServerFixture.RequestAsync(client, "GetUserConnections", new { }))["connections"]!.AsArray());
        Assert.Empty((await ServerFixture.RequestAsync(client, "GetConnectionConfigurations", new { }))["connections"]!.AsArray());
    }

    [Fact]
    public async Task AWebSourceIsSavedTestedReadIntoItsTimelinesDayRenamedAndDisconnected()
    {
        var port = ServerFixture.FreePort();
        var stub = await ServerFixture.StartStubAsync("websource/websource_server.py", port, "--activity", "Didrik planning", "Project D", "2027-04-06T09:00:00+00:00", "2027-04-06T10:30:00+00:00");
        try
        {
            var url = $"http://127.0.0.1:{port}/data";
            await server.CreateUserAsync("didrik", password: "Didrik-Pass-1357");
            using var client = await server.SignInAsync("didrik", "Didrik-Pass-1357");

            var form = JsonNode.Parse(await client.GetStringAsync("ui-api/connections/webSource/settings/d1"))!;
            Assert.Equal("title|url", string.Join("|", form["fields"]!.AsArray().Select(f => f!["id"])));
            var missing = await PostAsync(client, "settings/d1", new { title = "Feed", url = "" });
            Assert.Equal("url", missing["errorModels"]![0]!["fieldId"]!.GetValue<string>());
            Assert.Contains("type=Error", (await PostAsync(client, "testConnection", new { url = "not a url" }))["url"]!.GetValue<string>());
            Assert.Contains("type=Success", (await PostAsync(client, "testConnection", new { url }))["url"]!.GetValue<string>());

            await PostAsync(client, "settings/d1", new { title = "Didrik's feed", url });
            Assert.Equal("Didrik's feed", Assert.Single((await ServerFixture.RequestAsync(client, "GetUserConnections", new { }))["connections"]!.AsArray())!["name"]!.GetValue<string>());
            using var webSource = new HttpClient();
            (await webSource.PostAsync($"http://127.0.0.1:{port}/activities", new StringContent(
                """{"activities": [{"name": "Didrik review", "group": "Project D", "startTime": "2027-04-06T13:00:00+00:00", "endTime": "2027-04-06T14:00:00+00:00"}]}"""))).EnsureSuccessStatusCode();
            var day = (await ServerFixture.RequestAsync(client, "Search", new { @params = new { from = "2027-04-06", to = "2027-04-06" } })).AsArray()
                .Where(i => i!["itemType"]!.GetValue<string>() == "Activity").ToArray();
            Assert.Equal("Didrik planning,Didrik review", string.Join(",", day.Select(a => a!["name"]!.GetValue<string>()).Order()));
            Assert.All(day, a => Assert.Equal("CyveTor/WebSource", a!["timelineType"]!.GetValue<string>()));

            await PostAsync(client, "settings/d1", new { title = "Didrik's renamed feed", url });
            Assert.Equal("Didrik's renamed feed", JsonNode.Parse(await client.GetStringAsync("ui-api/connections/webSource/settings/d1"))!["fields"]![0]!["value"]!.GetValue<string>());
            Assert.Equal("Disconnect", (await PostAsync(client, "disconnect/d1", new { }))["type"]!.GetValue<string>());
            Assert.Empty((await ServerFixture.RequestAsync(client, "GetUserConnections", new { }))["connections"]!.AsArray());
            Assert.Empty((await ServerFixture.RequestAsync(client, "GetTypesAndDevices", new { }))["types"]!.AsArray());
        }
        finally
        {
            stub.Kill();
            stub.Dispose();
        }
    }

    private static async Task<JsonNode> PostAsync(HttpClient client, string action, object form)
    {
        var response = await client.PostAsJsonAsync($"ui-api/connections/webSource/{action}", form);
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }
}
