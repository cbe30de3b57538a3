/*
 * Checks the two combined-activity tools, which merge a user's application timeline with the tags
 * that cover the same time. SignInWithAppsAndTagAsync gives each test its own user, with Code.exe
 * from 08:00 to 09:20 and the tag Project A from 09:00 to 10:30. The MCP helpers imported from
 * McpTests carry the calls.
 */
using Xunit;
using static Oblatix.CyveTor.Server.Tests.McpTests;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class McpCombinedToolsTests(ServerFixture server)
{
    [Fact]
    public async Task GetCombinedActivitiesMergesTheAppsAndTagsByTime()
    {
        using var client = await SignInWithAppsAndTagAsync("aslaug");

        // The Tag filter keeps only periods covered by the tag, so 08:00-09:00, with Code.exe
        // alone, is dropped. The overlap 09:00-09:20 refers to both activities ([1,2]) and
        // 09:20-10:30 to the tag alone. Activities and groups sit in their own tables and are
        // referenced by number rather than repeated in each row.
        var combined = await CallAsync(client, "get_combined_activities", new
        {
            fields = new object[] { new { name = "activity/name" }, new { name = "group/summaryType" } }, fromTime = "2027-01-11T00:00:00", toTime = "2027-01-12T00:00:00",
            filter = "activities/any(a: a/group/summaryType eq 'Tag')"
        });
        Assert.Equal("""{"columns":["startTime","endTime","activityRefs"],"rows":[["2027-01-11T09:00:00","2027-01-11T09:20:00",[1,2]],["2027-01-11T09:20:00","2027-01-11T10:30:00",[2]]]}""",
            combined["combinedActivities"]!.ToJsonString());
        Assert.Equal("""{"columns":["ref","name","groupRef"],"rows":[[1,"Code.exe",1],[2,"Project A",2]]}""", combined["activities"]!.ToJsonString());
        Assert.Equal("""{"columns":["ref","summaryType"],"rows":[[1,"Application"],[2,"Tag"]]}""", combined["groups"]!.ToJsonString());
    }

    [Fact]
    public async Task GetCombinedActivitySummarySumsTheAppsPerHourWhileTagged()
    {
        using var client = await SignInWithAppsAndTagAsync("bjarne");

        // Asking for Application fields under the Tag filter counts Code.exe only while it is
        // tagged: 09:00-09:20, which is 20 minutes, all of it in the 09:00 hour bucket.
        var summary = await CallAsync(client, "get_combined_activity_summary", new
        {
            fields = new[] { new { name = "activity/name", summaryType = "Application" } }, fromDate = "2027-01-11", toDate = "2027-01-11",
            filter = "activities/any(a: a/group/summaryType eq 'Tag')", groupByTime = "Hour"
        });
        Assert.Equal("00:20:00", summary["totalDuration"]!.GetValue<string>());
        Assert.Equal("""{"columns":["duration","timeBucketRef","activityRef"],"rows":[["00:20:00",1,1]]}""", summary["combinedActivitySummaries"]!.ToJsonString());
        Assert.Equal("""{"columns":["ref","name"],"rows":[[1,"Code.exe"]]}""", summary["activities"]!.ToJsonString());
        Assert.Equal("""{"columns":["ref","datetime","totalDuration"],"rows":[[1,"2027-01-11T09:00:00","00:20:00"]]}""", summary["timeBuckets"]!.ToJsonString());
    }

    /// <summary>
    /// A signed-in user with Code.exe on 2027-01-11 08:00-09:20 UTC in an Apps timeline and the tag
    /// "Project A" on 09:00-10:30.
    /// </summary>
    private async Task<HttpClient> SignInWithAppsAndTagAsync(string username)
    {
        await server.CreateUserAsync(username, password: "Mcp-Combined-Pass-1357");
        var client = await server.SignInAsync(username, "Mcp-Combined-Pass-1357");
        // This header names the device, so the timeline below is created on "{username}-pc".
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", username + "-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = username + "-apps", name = "Apps", schema = new { name = "Application" } });
        await ServerFixture.V3PostAsync(client, $"api/timelines/{username}-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { new { entityId = "a1", values = new { start = "2027-01-11T08:00:00Z", end = "2027-01-11T09:20:00Z", name = "Code.exe" } } }
        });
        // The tag is written through the SaveTag request of the UI API, not through the MCP tools.
        await ServerFixture.RequestAsync(client, "SaveTag", new
        {
            timeIntervals = new[] { new { start = "2027-01-11T09:00:00", end = "2027-01-11T10:30:00" } }, tagCombination = "Project A", isBillable = false, notes = "x",
            eachDay = false, onlyWeekdays = false, date = "2027-01-11"
        });
        return client;
    }
}
