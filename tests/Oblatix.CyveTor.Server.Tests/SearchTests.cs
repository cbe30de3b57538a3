/*
 * An end-to-end test of the server's search requests, driven through the UI request endpoints. It
 * signs in one user and posts eight Application activities through the v3 timeline API, then
 * checks paging, tagging, CSV and Excel export, per-user isolation and deletion. Later assertions
 * rely on state left by earlier steps, such as tags and deletions, so the steps must keep their
 * order.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Shared.AppSettings;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// xUnit shares one ServerFixture instance among the tests of a collection and runs them one after
/// another.
/// </summary>
[Collection(ServerCollection.Name)]
public class SearchTests(ServerFixture server)
{
    [Fact]
    public async Task SearchFindsPagesExportsTagsAndDeletesTheUsersActivities()
    {
        await server.CreateUserAsync("dagny", password: "Dagny-Pass-1357");
        using var client = await server.SignInAsync("dagny", "Dagny-Pass-1357");
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "dagny-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = "dagny-apps", name = "Apps", schema = new { name = "Application" } });
        // Each tuple gives the entity id, the day and hour of start and end, and the name. For
        // example, "11T08:00" becomes "2027-01-11T08:00:00Z". The d activities fall on the 11th
        // and 12th, the p activities on the 13th and 14th, and p2 spans 13T07:00 to 14T12:00,
        // overlapping the other three.
        await ServerFixture.V3PostAsync(client, "api/timelines/dagny-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { ("d1", "11T08:00", "11T09:00", "Editor"), ("d2", "11T09:00", "11T09:30", "Browser"), ("d3", "12T10:00", "12T11:00", "Editor"), ("d4", "12T11:00", "12T11:20", "Mail"),
                    ("p1", "13T08:00", "13T09:00", "Paged"), ("p2", "13T07:00", "14T12:00", "Paged"), ("p3", "13T10:00", "13T11:00", "Paged"), ("p4", "14T09:00", "14T10:00", "Paged") }
                .Select(a => new { entityId = a.Item1, values = new { start = $"2027-01-{a.Item2}:00Z", end = $"2027-01-{a.Item3}:00Z", name = a.Item4 } })
        });
        // Both days count, so this range covers exactly d1 to d4.
        var all = new { from = "2027-01-11", to = "2027-01-12", timelineTypes = new[] { "Application" } };

        Assert.Equal(["Application"], (await ServerFixture.RequestAsync(client, "GetTypesAndDevices", new { }))["types"]!.AsArray().Select(t => t!.GetValue<string>()));
        // "editor" matches d1 and d3 despite the capital E. With maxCount 1 the newest match, d3,
        // comes back, and the last item carries the query for the next page.
        var page = (await ServerFixture.RequestAsync(client, "Search", new { @params = new { all.from, all.to, filter = "editor", maxCount = 1 } })).AsArray();
        Assert.Equal("12T10:00", Names(page, "startTime"));
        var next = page.Last()!["query"]!;
        // Passing the returned maxEndTime moves to the next older match, d1.
        Assert.Equal("11T08:00", Names((await ServerFixture.RequestAsync(client, "Search", new { @params = new { all.from, all.to, filter = "editor", maxCount = 1, maxEndTime = next["maxEndTime"] } })).AsArray(), "startTime"));

        // Following LoadMore to its end brings every match once, also a span (p2) that started before the last one shown.
        object? paging = new { from = "2027-01-13", to = "2027-01-14", filter = "paged", maxCount = 1 };
        // The loop stops once the last item of a page carries no query.
        var pagedIds = new List<int>();
        while (paging != null)
        {
            var items = (await ServerFixture.RequestAsync(client, "Search", new { @params = paging })).AsArray();
            pagedIds.AddRange(items.Where(i => i!["itemType"]!.GetValue<string>() == "Activity").Select(i => i!["activityId"]!.GetValue<int>()));
            paging = items.Last()!["query"]?.DeepClone();
        }

        // Four distinct ids and four ids in all means no match was repeated or skipped across
        // pages.
        Assert.Equal(4, pagedIds.Distinct().Count());
        Assert.Equal(4, pagedIds.Count);

        // Overlapping matches tag each moment once: 13T07:00 to 14T12:00.
        await ServerFixture.RequestAsync(client, "SearchTagAllAs", new { searchParams = new { from = "2027-01-13", to = "2027-01-14", filter = "paged" }, notes = "", tagCombination = "Paging", isBillable = false, tagMode = "Overwrite" });
        var pagingTags = (await ServerFixture.RequestAsync(client, "Search", new { @params = new { from = "2027-01-13", to = "2027-01-14", timelineTypes = new[] { "Tag" } } })).AsArray()
            .Where(i => i!["itemType"]!.GetValue<string>() == "Activity");
        // Tags cover the union of the overlaps rather than each span. p2 alone runs 29 hours and
        // contains p1, p3 and p4, so the sum is 29, not 1+29+1+1=32.
        Assert.Equal(29, pagingTags.Sum(t => (t!["endTime"]!.GetValue<DateTimeOffset>() - t["startTime"]!.GetValue<DateTimeOffset>()).TotalHours));

        // The ISO setting gives the export dates the form 2027-01-12T11:00:00 asserted below.
        using (var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.Update("export.dateTimeFormat", "Iso");
            await updater.CommitAsync();
        }

        // "-editor" excludes Editor matches, leaving Mail and Browser, newest first. TrimStart
        // drops the byte-order mark before the lines are compared.
        var export = await ServerFixture.PostRequestAsync(client, "ExportSearchResult", new { searchParams = new { all.from, all.to, filter = "-editor" }, exportType = "Csv", fileName = "dagny.csv" });
        Assert.Equal(["Device,Type,Start,End,Duration,Name,Notes", ",Application,2027-01-12T11:00:00,2027-01-12T11:20:00,0:20:00,Mail,", ",Application,2027-01-11T09:00:00,2027-01-11T09:30:00,0:30:00,Browser,"],
            (await export.Content.ReadAsStringAsync()).TrimStart('\uFEFF').TrimEnd().Split(Environment.NewLine));
        var mail = (await ServerFixture.RequestAsync(client, "Search", new { @params = new { all.from, all.to, filter = "mail" } })).AsArray()[1]!["activityId"]!.GetValue<int>();
        var selected = await ServerFixture.PostRequestAsync(client, "ExportSelectedSearchResult", new { activities = new[] { new { timelineKey = "dagny-apps", activityId = mail } }, exportType = "Excel", fileName = "dagny.xlsx" });
        // An .xlsx file is a zip archive, so it starts with the bytes "PK".
        Assert.Equal("PK", System.Text.Encoding.ASCII.GetString((await selected.Content.ReadAsByteArrayAsync())[..2]));
        await server.CreateUserAsync("dagfinn", password: "Dagfinn-Pass-1357");
        using var dagfinn = await server.SignInAsync("dagfinn", "Dagfinn-Pass-1357");
        dagfinn.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "dagfinn-pc");
        await ServerFixture.V3PostAsync(dagfinn, "api/timelines", new { timelineKey = "dagfinn-apps", name = "Apps", schema = new { name = "Application" } });
        await ServerFixture.V3PostAsync(dagfinn, "api/timelines/dagfinn-apps/changes", new { schema = new { name = "Application" }, changes = new[] { new { entityId = "f1", values = new { start = "2027-01-12T11:00:00Z", end = "2027-01-12T11:20:00Z", name = "Mail" } } } });
        var theirs = (await ServerFixture.RequestAsync(dagfinn, "Search", new { @params = new { all.from, all.to } })).AsArray()[1]!["activityId"]!.GetValue<int>();
        var mixed = await ServerFixture.PostRequestAsync(client, "ExportSelectedSearchResult", new { activities = new[] { new { timelineKey = "dagny-apps", activityId = mail }, new { timelineKey = "dagfinn-apps", activityId = theirs } }, exportType = "Csv", fileName = "dagny.csv" });
        // Two lines, header and dagny's Mail: the other user's activity is left out of this user's
        // export.
        Assert.Equal(2, (await mixed.Content.ReadAsStringAsync()).TrimEnd().Split(Environment.NewLine).Length);
        var noTags = await ServerFixture.PostRequestAsync(dagfinn, "ExportSearchResult", new { searchParams = new { all.from, all.to, timelineTypes = new[] { "Tag" } }, exportType = "Csv", fileName = "dagfinn.csv" });
        // A user without tags gets only the header, which has the tag columns instead of Type and
        // Name.
        Assert.Equal("Device,Start,End,Duration,Tag,Notes", (await noTags.Content.ReadAsStringAsync()).TrimStart('\uFEFF').TrimEnd());
        // ".." as a file name makes the export fail with status 500.
        await ServerFixture.RequestAsync(client, "ExportSearchResult", new { searchParams = all, exportType = "Csv", fileName = ".." }, HttpStatusCode.InternalServerError);
        // Removes the files named in the exports above.
        File.Delete("dagny.csv");
        File.Delete("dagny.xlsx");

        // Tags d1 and d3 as Writing. In Untagged mode, the Admin tag below only fills the Mail
        // interval, which has no tag yet.
        await ServerFixture.RequestAsync(client, "SearchTagAllAs", new { searchParams = new { all.from, all.to, all.timelineTypes, filter = "editor" }, notes = "", tagCombination = "Writing", isBillable = false, tagMode = "Overwrite" });
        await ServerFixture.RequestAsync(client, "SearchTagSelectedAs", new { timeIntervals = new[] { new { start = "2027-01-12T11:00:00+00:00", end = "2027-01-12T11:20:00+00:00" } }, notes = "", tagCombination = "Admin", isBillable = false, tagMode = "Untagged" });
        // Tags come newest first: Admin at 12T11:00, then Writing at 12T10:00 and 11T08:00.
        Assert.Equal("Admin|Writing|Writing", Names((await ServerFixture.RequestAsync(client, "Search", new { @params = new { all.from, all.to, timelineTypes = new[] { "Tag" } } })).AsArray(), "name"));
        // Browser is the only Application activity of the range left without a tag.
        Assert.Equal("Browser", Names((await ServerFixture.RequestAsync(client, "Search", new { @params = new { all.from, all.to, all.timelineTypes, onlyUntagged = true } })).AsArray(), "name"));

        await ServerFixture.RequestAsync(client, "SearchDeleteSelected", new { activities = new[] { new { timelineKey = "dagny-apps", activityId = mail } } });
        await ServerFixture.RequestAsync(client, "SearchDeleteAll", new { searchParams = new { all.from, all.to, all.timelineTypes, filter = "browser" } });
        // After Mail is deleted by id and every Browser match by search, only the two Editor
        // activities remain.
        Assert.Equal("Editor|Editor", Names((await ServerFixture.RequestAsync(client, "Search", new { @params = all })).AsArray(), "name"));
    }

    /// <summary>
    /// Joins the Activity items with "|". Any field other than "name" reads characters 8 to 15 of
    /// startTime, so "2027-01-12T10:00:00Z" gives "12T10:00".
    /// </summary>
    private static string Names(JsonArray items, string field) =>
        string.Join("|", items.Where(i => i!["itemType"]!.GetValue<string>() == "Activity").Select(i => field == "name" ? i!["name"]!.GetValue<string>() : i!["startTime"]!.GetValue<string>()[8..16]));
}
