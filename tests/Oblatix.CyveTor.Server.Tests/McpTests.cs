/*
 * Checks the MCP endpoint itself (sign-in, HTTP methods, content types and the tool list) and the
 * tools for users, teams and screenshots. Its internal helpers are shared with the other MCP test
 * classes. Call builds a JSON-RPC tools/call body, and PostAsync posts any body to "mcp" accepting
 * JSON or an event stream. ReadAsync asserts 200 and parses the single data line of the event, and
 * CallAsync chains the three and returns result.structuredContent.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Shared.Teams;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class McpTests(ServerFixture server)
{
    [Fact]
    public async Task McpAnswers401SignedOutAnd405ToGet()
    {
        using var signedOut = server.CreateClient();
        // A client without a sign-in is answered with 401 whatever the JSON-RPC body says, and a
        // signed-in GET gets 405.
        Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync(signedOut, """{"jsonrpc":"2.0","id":1,"method":"tools/list"}""")).StatusCode);

        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.MethodNotAllowed, (await admin.GetAsync("mcp")).StatusCode);
    }

    [Fact]
    public async Task OctetStreamIsReadAsJsonAndToolsListListsTheToolsInTheBuild()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        // Sent as application/octet-stream, the body must still be read as JSON.
        var response = await PostAsync(admin, """{"jsonrpc":"2.0","id":1,"method":"tools/list"}""", "application/octet-stream");

        // The names are sorted so the comparison does not depend on the order in which the server
        // lists its 16 tools.
        var tools = (await ReadAsync(response))["result"]!["tools"]!.AsArray().Select(t => t!["name"]!.GetValue<string>()).Order();
        Assert.Equal(["export_auto_tag_settings", "get_auto_tags_docs", "get_available_tags", "get_combined_activities", "get_combined_activity_summary", "get_environments", "get_group_summary", "get_groups", "get_screenshot_image", "get_screenshots", "get_teams", "get_timeline_and_summary_types", "get_timelines", "get_users", "import_auto_tag_settings", "save_tag_activities"], tools);
    }

    [Fact]
    public async Task GetUsersFiltersByODataAndRefusesAnUnknownField()
    {
        var sigrun = await server.CreateUserAsync("sigrun");
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);

        // The columns come back as id then username, not in the order the fields were asked for.
        // AllUsers lets the admin see accounts other than its own.
        var users = await CallAsync(admin, "get_users", new { fields = new[] { "username", "id" }, filter = "contains(tolower(username), 'sigr')", userScope = "AllUsers" });
        Assert.Equal("""{"columns":["id","username"],"rows":[[%ID%,"sigrun"]]}""".Replace("%ID%", sigrun.UserId.ToString()), users["users"]!.ToJsonString());

        // An unknown field gives a null table and a note that starts with the list of invalid
        // fields, rather than a JSON-RPC error.
        var wrong = await CallAsync(admin, "get_users", new { fields = new[] { "shoeSize" } });
        Assert.Null(wrong["users"]);
        Assert.StartsWith("Invalid fields: shoeSize.", wrong["notes"]!.GetValue<string>());
    }

    [Fact]
    public async Task GetTeamsListsTeamsWithMembersAsRefsIntoTheUsersTable()
    {
        var torvald = await server.CreateUserAsync("torvald");
        var ragna = await server.CreateUserAsync("ragna");
        await server.Resolve<TeamDatabase>().SaveAsync(new Team(0, "Torvald's crew", [new TeamMember(torvald.UserId, null), new TeamMember(ragna.UserId, null)], null), CancellationToken.None);
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);

        var teams = await CallAsync(admin, "get_teams", new { fields = new[] { "name", "user/username" }, filter = "members/any(m: m/username eq 'torvald')" });
        Assert.Equal("""{"columns":["name","memberRefs"],"rows":[["Torvald's crew",[1,2]]]}""", teams["teams"]!.ToJsonString().Replace("\\u0027", "'"));
        Assert.Equal("""{"columns":["ref","username"],"rows":[[1,"torvald"],[2,"ragna"]]}""", teams["users"]!.ToJsonString());
    }

    [Fact]
    public async Task GetScreenshotsListsTheDevicesScreenshotsAndGetScreenshotImageReturnsOne()
    {
        var solveig = await server.CreateUserAsync("solveig", password: "Solveig-Pass-1357");
        // Screenshot files are placed straight into the data folder under screenshots/{user
        // id}/{device}, the layout the tool reads from.
        var folder = Directory.CreateDirectory(Path.Combine(server.DataFolder, "screenshots", solveig.UserId.ToString(), "solveig-pc")).FullName;
        // Each file name carries the time with its offset, the size in pixels, a number later used
        // as the file size, and a trailing number. The contents written are only a few bytes.
        await File.WriteAllBytesAsync(Path.Combine(folder, "20270111T083000+0200_1920x1080_84512_1.jpg"), [0xFF, 0xD8, 1, 2]);
        await File.WriteAllBytesAsync(Path.Combine(folder, "20270111T093000+0200_800x600_1234_0.png"), [0x89, 3, 4]);
        using var client = await server.SignInAsync("solveig", "Solveig-Pass-1357");

        // The files hold 4 and 3 bytes, so fileSize gt 2000 can keep the jpg only by reading 84512
        // from its name. The png, named with 1234, is dropped.
        var screenshots = await CallAsync(client, "get_screenshots", new
        {
            fields = new[] { "sequence", "time", "width", "mimeType" }, environmentId = "solveig-pc", fromTime = "2027-01-11T00:00:00", toTime = "2027-01-11T23:59:59",
            filter = "fileSize gt 2000"
        });
        // A screenshot's sequence is its time as Unix milliseconds, taken with the +02:00 offset
        // from the name. The time column shows the local 08:30 with no offset.
        var sequence = DateTimeOffset.Parse("2027-01-11T08:30:00+02:00").ToUnixTimeMilliseconds();
        Assert.Equal($$"""{"columns":["sequence","time","width","mimeType"],"rows":[[{{sequence}},"2027-01-11T08:30:00",1920,"image/jpeg"]]}""", screenshots["screenshots"]!.ToJsonString());

        // get_screenshot_image is read from result.content rather than structuredContent. It comes
        // back as an image item whose data is the file's bytes in Base64.
        var image = (await ReadAsync(await PostAsync(client, Call("get_screenshot_image", new { environmentId = "solveig-pc", sequence }))))["result"]!["content"]![0]!;
        Assert.Equal(("image", "image/jpeg", Convert.ToBase64String([0xFF, 0xD8, 1, 2])), (image["type"]!.GetValue<string>(), image["mimeType"]!.GetValue<string>(), image["data"]!.GetValue<string>()));
    }

    internal static string Call(string tool, object request) =>
        new JsonObject { ["jsonrpc"] = "2.0", ["id"] = 1, ["method"] = "tools/call", ["params"] = new JsonObject { ["name"] = tool, ["arguments"] = new JsonObject { ["request"] = System.Text.Json.JsonSerializer.SerializeToNode(request) } } }.ToJsonString();

    /// <summary>
    /// The tool's structured answer.
    /// </summary>
    internal static async Task<JsonNode> CallAsync(HttpClient client, string tool, object request) =>
        (await ReadAsync(await PostAsync(client, Call(tool, request))))["result"]!["structuredContent"]!;

    /// <summary>
    /// The content type is set on the content headers after construction, so a test can send a type
    /// other than JSON.
    /// </summary>
    internal static async Task<HttpResponseMessage> PostAsync(HttpClient client, string body, string contentType = "application/json")
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "mcp") { Content = new StringContent(body, Encoding.UTF8) };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        request.Headers.Accept.ParseAdd("application/json");
        request.Headers.Accept.ParseAdd("text/event-stream");
        return await client.SendAsync(request);
    }

    /// <summary>
    /// The JSON-RPC answer, sent as a server-sent event.
    /// </summary>
    internal static async Task<JsonNode> ReadAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Single fails the test unless exactly one line of the event body starts with "data: ".
        var data = (await response.Content.ReadAsStringAsync()).Split('\n').Single(l => l.StartsWith("data: "));
        return JsonNode.Parse(data["data: ".Length..])!;
    }
}
