/*
 * Drives the auto tag tools over the MCP endpoint. Each test signs in through ServerFixture, posts
 * a JSON-RPC tools/call to "mcp" and checks the structured result. The import test uses a user of
 * its own, because it replaces that user's auto tag settings and then reads them back through
 * export. The private Call and CallAsync build and read the request the same way as the helpers in
 * McpTests.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class McpAutoTagToolsTests(ServerFixture server)
{
    [Fact]
    public async Task GetAutoTagsDocsDescribesTheFormatWithAnExample()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);

        // The tool takes no arguments, so an empty anonymous object is sent as the request. The
        // text it returns must name the `autoTags` field, list the five match types and carry an
        // example entry.
        var docs = (await CallAsync(admin, "get_auto_tags_docs", new { }))["documentation"]!.GetValue<string>();
        Assert.Contains("`autoTags`", docs);
        Assert.Contains("Contains, Equals, StartsWith, EndsWith, Regex", docs);
        Assert.Contains("\"tagCombination\":\"Project X, Billable\"", docs);
    }

    [Fact]
    public async Task ExportAutoTagSettingsIsNullWithANoteForAUserWithoutAnAutoTagTimeline()
    {
        // A freshly created user has no auto tag timeline yet, so export answers with a null
        // setting and a note instead of an empty document.
        await server.CreateUserAsync("yngve", password: "Yngve-Pass-2468");
        using var yngve = await server.SignInAsync("yngve", "Yngve-Pass-2468");

        var export = await CallAsync(yngve, "export_auto_tag_settings", new { });
        Assert.Null(export["autoTagSettings"]);
        Assert.Equal("The user has no auto tag timeline.", export["notes"]!.GetValue<string>());
    }

    [Fact]
    public async Task ImportAutoTagSettingsReplacesTheSettingsThatExportReturnsAndRefusesAMalformedFile()
    {
        await server.CreateUserAsync("zakarias", password: "Zakarias-Pass-1357");
        using var zakarias = await server.SignInAsync("zakarias", "Zakarias-Pass-1357");
        const string settings = """{"autoTags":[{"tagCombination":"Fjord, Billable","rules":[{"timelineType":"Application","matchType":"Contains","value":"Ferry","caseSensitive":false}],"notes":"Crossing"}],"globalSettings":{"enabled":true,"minDurationSeconds":30}}""";

        // The export must return the imported text character for character, so the property order
        // and spacing of settings are part of what is checked.
        var import = await CallAsync(zakarias, "import_auto_tag_settings", new { autoTagSettings = settings });
        Assert.StartsWith("Imported 1 auto tags with 1 rules into ServerAutoTag-", import["notes"]!.GetValue<string>());
        Assert.Equal(settings, (await CallAsync(zakarias, "export_auto_tag_settings", new { }))["autoTagSettings"]!.GetValue<string>());

        // This payload has an unknown matchType and lacks the final closing brace. The tool
        // answers with a note rather than a JSON-RPC error, and the export that follows shows the
        // stored settings were left as they were.
        var malformed = await CallAsync(zakarias, "import_auto_tag_settings", new { autoTagSettings = """{"autoTags":[{"tagCombination":"Fjord","rules":[{"matchType":"Sometimes"}]}]""" });
        Assert.StartsWith("The auto tag settings were not imported:", malformed["notes"]!.GetValue<string>());
        Assert.Equal(settings, (await CallAsync(zakarias, "export_auto_tag_settings", new { }))["autoTagSettings"]!.GetValue<string>());
    }

    /// <summary>
    /// Wraps the request object as the single "request" argument of a JSON-RPC tools/call with id
    /// 1, with the tool name in params.name.
    /// </summary>
    private static string Call(string tool, object request) =>
        new JsonObject { ["jsonrpc"] = "2.0", ["id"] = 1, ["method"] = "tools/call", ["params"] = new JsonObject { ["name"] = tool, ["arguments"] = new JsonObject { ["request"] = System.Text.Json.JsonSerializer.SerializeToNode(request) } } }.ToJsonString();

    /// <summary>
    /// The tool's structured answer.
    /// </summary>
    private static async Task<JsonNode> CallAsync(HttpClient client, string tool, object request)
    {
        // The answer comes back as a server-sent event, so both JSON and event-stream are
        // accepted. Single throws unless the body has exactly one "data: " line, and the JSON
        // after that prefix is reduced to result.structuredContent.
        using var message = new HttpRequestMessage(HttpMethod.Post, "mcp") { Content = new StringContent(Call(tool, request), Encoding.UTF8, "application/json") };
        message.Headers.Accept.ParseAdd("application/json");
        message.Headers.Accept.ParseAdd("text/event-stream");
        var response = await client.SendAsync(message);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var data = (await response.Content.ReadAsStringAsync()).Split('\n').Single(l => l.StartsWith("data: "));
        return JsonNode.Parse(data["data: ".Length..])!["result"]!["structuredContent"]!;
    }
}
