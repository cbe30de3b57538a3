/*
 * Integration tests for the tag analytics report and for the shared report that can be read signed
 * out. Each test creates its own user on the shared server and has the admin set the tag list. It
 * saves tagged intervals through the SaveTag request and reads the JSON answer. Rows and Number
 * flatten that answer into one compact string, so one assertion checks every row, column and label
 * at once.
 */
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// Tests in this collection share one ServerFixture and do not run in parallel with each other.
/// Users and the tag list persist between tests, so each test uses its own user name.
/// </summary>
[Collection(ServerCollection.Name)]
public class TagReportTests(ServerFixture server)
{
    [Fact]
    public async Task TagReportGivesTheNextTagsHoursByPeriodWithTheBillableShare()
    {
        await server.CreateUserAsync("quirin", password: "Quirin-Pass-1357");
        using var client = await server.SignInAsync("quirin", "Quirin-Pass-1357");
        using (var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword))
        {
            await ServerFixture.SetTagListAsync(admin);
        }

        // 2027-05-03 is a Monday, so these four intervals fall on Monday, Tuesday, Tuesday of the
        // next week, and Wednesday. Only the first two start with the Quirin Project tag.
        await SaveTagAsync(client, "2027-05-03T09:00:00", "2027-05-03T10:30:00", "Quirin Project, Design", true, "mock-ups");
        await SaveTagAsync(client, "2027-05-11T13:00:00", "2027-05-11T14:00:00", "Quirin Project, Testing", false, "");
        await SaveTagAsync(client, "2027-05-04T08:00:00", "2027-05-04T09:00:00", "Quirin Other", false, "");
        await SaveTagAsync(client, "2027-05-05T08:00:00", "2027-05-05T09:00:00", "", true, "");

        // With startTags, each row is named by the tag after the matched prefix, so the rows are
        // Design and Testing. The prefix matches despite the lower case. Week columns begin on the
        // Mondays 2027-05-03 and 2027-05-10.
        var report = JsonNode.Parse(await client.GetStringAsync("ui-api/analytics/tags/getTags?from=2027-05-03&to=2027-05-16&groupBy=Week&startTags=quirin project"))!;
        Assert.Equal(["2027-05-03", "2027-05-10"], report["columns"]!.AsArray().Select(c => c!.GetValue<string>()));
        // Design has 1.5 hours in week one and 0 in week two, with a Billable label of 1.5 because
        // it was saved billable. Testing is not billable, so its label list is empty.
        Assert.Equal("Design:1.5,0|Billable:1.5;Testing:0,1|", Rows(report));

        // The unknown groupBy value still gives dated columns, but only the two Tuesdays in the
        // range appear, which shows daysOfWeek=2 selecting Tuesday.
        var notBillable = JsonNode.Parse(await client.GetStringAsync("ui-api/analytics/tags/getTags?from=2027-05-03&to=2027-05-16&groupBy=Bogus&billableFilter=2&daysOfWeek=2&hoursOfDay=8-9"))!;
        Assert.Equal(["2027-05-04", "2027-05-11"], notBillable["columns"]!.AsArray().Select(c => c!.GetValue<string>()));
        // Design is billable and on a Monday, and Testing runs from 13:00 to 14:00, outside hours
        // 8-9. That leaves only Quirin Other: 1 hour on May 4 and 0 on May 11. With no startTags,
        // the row is named by the full combination.
        Assert.Equal("Quirin Other:1,0|", Rows(notBillable));

        // Time tagged with a label alone is left out as untagged time is.
        var all = JsonNode.Parse(await client.GetStringAsync("ui-api/analytics/tags/getTags?from=2027-05-04&to=2027-05-05&groupBy=Total"))!;
        // Total grouping gives a single column, so the row has one hour value.
        Assert.Equal("Quirin Other:1|", Rows(all));
    }

    [Fact]
    public async Task SharedReportIsReadSignedOutByItsHashAndAnUnknownHashIsRefused()
    {
        await server.CreateUserAsync("runa", password: "Runa-Pass-1357");
        using var client = await server.SignInAsync("runa", "Runa-Pass-1357");
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        await ServerFixture.SetTagListAsync(admin);
        await SaveTagAsync(client, "2027-06-07T09:00:00", "2027-06-07T11:00:00", "Runa Client, Support", false, "calls");
        await SaveTagAsync(client, "2027-06-08T09:00:00", "2027-06-08T10:00:00", "Runa Client, Design", true, "logo");
        // This interval's notes mention Runa Client but its combination does not start with that
        // tag, so the shared report must leave its 2 hours out.
        await SaveTagAsync(client, "2027-06-08T10:00:00", "2027-06-08T12:00:00", "Runa Elsewhere", false, "Runa Client call");
        (await admin.PostAsync("ui-api/sharedReportSettings/edit", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["name"] = "Runa's client", ["tagCombinations"] = "Runa Client", ["billableFilterType"] = "0" }))).EnsureSuccessStatusCode();
        // The shared report's hash is only known from the admin's list, so it is looked up by the
        // report's name.
        var hash = JsonNode.Parse(await admin.GetStringAsync("ui-api/sharedReportSettings/getAll"))!.AsArray().Single(r => r!["name"]!.GetValue<string>() == "Runa's client")!["hash"]!
            .GetValue<string>();
        // This client never signs in, so each request below proves the hash alone grants access.
        using var anonymous = server.CreateClient();

        Assert.Equal("yyyy-MM-dd", JsonNode.Parse(await anonymous.GetStringAsync($"ui-api/sharedReport/{hash}/settings"))!["dateFormat"]!.GetValue<string>());
        var report = JsonNode.Parse(await anonymous.GetStringAsync($"ui-api/sharedReport/getSharedReport?from=2027-06-07&to=2027-06-08&groupBy=Day&hash={hash}"))!;
        // The total of 3 is Support's 2 hours plus Design's 1 hour. billableFilterType 0 keeps
        // both billable and non-billable time.
        Assert.Equal(("Runa's client", 3.0), (report["name"]!.GetValue<string>(), report["totalHours"]!.GetValue<double>()));
        // The Day columns hold 2 hours on 2027-06-07 and 1 hour on 2027-06-08.
        Assert.Equal([2.0, 1.0], report["tagCombinations"]![0]!["hours"]!.AsArray().Select(h => h!.GetValue<double>()));

        // Total grouping yields exactly one group, whose tags list each combination with its notes
        // and hours.
        var table = JsonNode.Parse(await anonymous.GetStringAsync($"ui-api/sharedReport/getSharedReportTable?from=2027-06-07&to=2027-06-08&groupBy=Total&hash={hash}&maxResultCount=10"))!;
        var group = table["groups"]!.AsArray().Single()!;
        Assert.Equal((3.0, "Runa Client, Support:calls:2|Runa Client, Design:logo:1"), (group["totalHours"]!.GetValue<double>(),
            string.Join("|", group["tags"]!.AsArray().Select(t => $"{t!["tagCombination"]}:{t["notes"]}:{Number(t["totalHours"])}"))));

        // An unknown hash gives 404 on the settings route but 403 on the report and table routes.
        Assert.Equal(HttpStatusCode.NotFound, (await anonymous.GetAsync("ui-api/sharedReport/no-such-hash/settings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await anonymous.GetAsync("ui-api/sharedReport/getSharedReport?from=2027-06-07&to=2027-06-08&groupBy=Day&hash=no-such-hash")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden,
            (await anonymous.GetAsync("ui-api/sharedReport/getSharedReportTable?from=2027-06-07&to=2027-06-08&groupBy=Day&hash=no-such-hash&maxResultCount=10")).StatusCode);
    }

    /// <summary>
    /// Sends one interval through the fixture's SaveTag request. The date field is the first ten
    /// characters of start, for example "2027-05-03".
    /// </summary>
    private static Task SaveTagAsync(HttpClient client, string start, string end, string tagCombination, bool isBillable, string notes) =>
        ServerFixture.RequestAsync(client, "SaveTag", new
        {
            timeIntervals = new[] { new { start, end } }, tagCombination, isBillable, notes, eachDay = false, onlyWeekdays = false, date = start[..10]
        });

    /// <summary>
    /// Formats each row as "name:hour,hour|label:hours,...", with rows joined by ";". For example,
    /// a Design row with 1.5 and 0 hours and a billable label becomes "Design:1.5,0|Billable:1.5".
    /// </summary>
    private static string Rows(JsonNode report) => string.Join(";", report["rows"]!.AsArray().Select(r =>
        $"{r!["name"]}:{string.Join(",", r["hours"]!.AsArray().Select(Number))}|{string.Join(",", r["labelsHours"]!.AsArray().Select(l => $"{l!["name"]}:{Number(l["totalHours"])}"))}"));

    /// <summary>
    /// The invariant culture keeps the decimal point a dot on any machine locale, and whole values
    /// print without decimals, so 1.0 becomes "1".
    /// </summary>
    private static string Number(JsonNode? number) => number!.GetValue<double>().ToString(CultureInfo.InvariantCulture);
}
