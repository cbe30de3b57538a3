/*
 * Checks the MCP tools that list timelines, devices, groups and tags and that sum time per group,
 * plus the tool that writes tags. SignInWithAppsAsync gives each test its own user with one
 * Code.exe activity, 08:00-09:20, on device "{username}-pc". The calls go through the helpers in
 * McpTests. Most answers are tables of columns and rows in which related records, such as a device
 * or an owner, appear as numbered refs into a separate table of the same answer.
 */
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Xunit;
using static Oblatix.CyveTor.Server.Tests.McpTests;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class McpGroupToolsTests(ServerFixture server)
{
    [Fact]
    public async Task GetTimelineAndSummaryTypesNamesTheTypesOfTheUsersTimelines()
    {
        using var client = await SignInWithAppsAsync("ulrik");

        // With one Application timeline, the user's type list holds a single entry with a timeline
        // count of 1.
        var types = await CallAsync(client, "get_timeline_and_summary_types", new { userScope = "CurrentUser" });
        Assert.Equal("""[{"type":"Application","timelineCount":1,"summaryTypes":["Application"]}]""", types["timelineTypes"]!.ToJsonString());
    }

    [Fact]
    public async Task GetTimelinesGivesTheActivitySpanWithTheDeviceAndOwnerAsRefs()
    {
        using var client = await SignInWithAppsAsync("vibeke");

        // Requesting environment/id and user/username turns those fields into environmentRef and
        // ownerRef columns, each pointing at row 1 of the environments and users tables. The
        // activity span is the start and end of the single activity.
        var timelines = await CallAsync(client, "get_timelines", new
        {
            fields = new[] { "key", "type", "firstActivityStartTime", "lastActivityEndTime", "environment/id", "user/username" }, filter = "environment/id eq 'vibeke-pc'"
        });
        Assert.Equal("""{"columns":["key","type","firstActivityStartTime","lastActivityEndTime","environmentRef","ownerRef"],"rows":[["vibeke-apps","Application","2027-01-11T08:00:00","2027-01-11T09:20:00",1,1]]}""",
            timelines["timelines"]!.ToJsonString());
        Assert.Equal("""{"columns":["ref","id"],"rows":[[1,"vibeke-pc"]]}""", timelines["environments"]!.ToJsonString());
        Assert.Equal("""{"columns":["ref","username"],"rows":[[1,"vibeke"]]}""", timelines["users"]!.ToJsonString());
    }

    [Fact]
    public async Task GetEnvironmentsListsTheUsersDevicesWithTheirOwners()
    {
        using var client = await SignInWithAppsAsync("wenche");

        // Only devices matching both the type and the owner filter come back, and the owner again
        // appears as a ref.
        var environments = await CallAsync(client, "get_environments", new { fields = new[] { "id", "user/username" }, filter = "environmentType eq 'client' and owner/username eq 'wenche'" });
        Assert.Equal("""{"columns":["id","ownerRef"],"rows":[["wenche-pc",1]]}""", environments["environments"]!.ToJsonString());
        Assert.Equal("""{"columns":["ref","username"],"rows":[[1,"wenche"]]}""", environments["users"]!.ToJsonString());
    }

    [Fact]
    public async Task GetGroupsListsTheActivityNamesOfTheTimelinesByKey()
    {
        using var client = await SignInWithAppsAsync("yrsa");
        // The group key is derived from the lowercase application name, while the group's name
        // keeps the casing Code.exe was recorded with.
        var key = ReportActivityReader.GetId("code.exe").ToString();

        var groups = await CallAsync(client, "get_groups", new { fields = new[] { "key", "summaryType", "name", "timeline/key" }, summaryTypes = new[] { "Application" }, groupKeys = new[] { key } });
        // The $$ raw string lets {{key}} interpolate the key while single braces stay literal
        // JSON.
        Assert.Equal($$"""{"columns":["key","summaryType","name","timelineRef"],"rows":[["{{key}}","Application","Code.exe",1]]}""", groups["groups"]!.ToJsonString());
        Assert.Equal("""{"columns":["ref","key"],"rows":[[1,"yrsa-apps"]]}""", groups["timelines"]!.ToJsonString());
    }

    [Fact]
    public async Task GetGroupSummarySumsTheTimeOfEachGroupPerDay()
    {
        using var client = await SignInWithAppsAsync("zenta");

        // Grouped by day from 10 to 11 January, the 10th gets a bucket with zero duration and only
        // the 11th holds Code.exe's 01:20 (08:00 to 09:20). groupSummaries lists only the nonzero
        // row, pointing at bucket 2.
        var summary = await CallAsync(client, "get_group_summary", new
        {
            fields = new[] { "name", "duration" }, fromDate = "2027-01-10", toDate = "2027-01-11", summaryType = "Application", groupByTime = "Day"
        });
        Assert.Equal("01:20:00", summary["totalDuration"]!.GetValue<string>());
        Assert.Equal("""{"columns":["ref","date","totalDuration"],"rows":[[1,"2027-01-10","00:00:00"],[2,"2027-01-11","01:20:00"]]}""", summary["timeBuckets"]!.ToJsonString());
        Assert.Equal("""{"columns":["name","duration","timeBucketRef"],"rows":[["Code.exe","01:20:00",2]]}""", summary["groupSummaries"]!.ToJsonString());
    }

    [Fact]
    public async Task GetAvailableTagsListsTheRecentTagCombinations()
    {
        using var client = await SignInWithAppsAsync("oddvar");
        await ServerFixture.RequestAsync(client, "SaveTag", new
        {
            timeIntervals = new[] { new { start = "2027-01-11T09:00:00", end = "2027-01-11T10:30:00" } }, tagCombination = "Project A, Design", isBillable = true, notes = "x",
            eachDay = false, onlyWeekdays = false, date = "2027-01-11"
        });

        // The filter lowercases each tag, so 'design' matches "Design". The combination "Project
        // A, Design" comes back split into its two tags next to its display name.
        var tags = await CallAsync(client, "get_available_tags", new { fields = new[] { "tags", "displayName", "notes", "isBillable" }, filter = "tags/any(t: tolower(t) eq 'design')" });
        Assert.Equal("""{"columns":["tags","displayName","notes","isBillable"],"rows":[[["Project A","Design"],"Project A, Design","x",true]]}""", tags["availableTags"]!.ToJsonString());
    }

    [Fact]
    public async Task SaveTagActivitiesWritesTagsThatGetGroupsThenLists()
    {
        using var client = await SignInWithAppsAsync("halvdan");

        // Saves one tag activity in Overwrite mode over the first hour of Code.exe.
        var saved = await CallAsync(client, "save_tag_activities", new
        {
            activities = new[] { new { startTime = "2027-01-11T08:00:00", endTime = "2027-01-11T09:00:00", tagCombination = "Client B, Review" } }, tagMode = "Overwrite"
        });
        Assert.Equal("Saved 1 tag activities (Overwrite).", saved["notes"]!.GetValue<string>());

        // The saved combination becomes one Tag group named by the whole "Client B, Review" text,
        // not one group per tag.
        var groups = await CallAsync(client, "get_groups", new { fields = new[] { "summaryType", "name" }, summaryTypes = new[] { "Tag" } });
        Assert.Equal("""{"columns":["summaryType","name"],"rows":[["Tag","Client B, Review"]]}""", groups["groups"]!.ToJsonString());
    }

    /// <summary>
    /// A signed-in user with an Apps timeline on the device "{username}-pc" holding Code.exe on
    /// 2027-01-11 08:00-09:20 UTC.
    /// </summary>
    private async Task<HttpClient> SignInWithAppsAsync(string username)
    {
        await server.CreateUserAsync(username, password: "Mcp-Groups-Pass-2468");
        var client = await server.SignInAsync(username, "Mcp-Groups-Pass-2468");
        // The environment header picks the device that the timeline below is recorded on.
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", username + "-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = username + "-apps", name = "Apps", schema = new { name = "Application" } });
        await ServerFixture.V3PostAsync(client, $"api/timelines/{username}-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { new { entityId = "a1", values = new { start = "2027-01-11T08:00:00Z", end = "2027-01-11T09:20:00Z", name = "Code.exe" } } }
        });
        return client;
    }
}
