/*
 * Checks the productivity and categories reports against activities posted through the timelines
 * API by test users. Each test posts application activities with known start and end times, then
 * adds global assignments that map application names to a productivity type or a category. The
 * expected strings are sums of those durations in seconds, per user, team, day, hour or
 * application. Assignments live in the global settings of the shared server, so the user-specific
 * one is removed again in a finally block.
 */
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Teams;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class ProductivityReportsTests(ServerFixture server)
{
    [Fact]
    public async Task ProductivityReportsShowTheTeamsProductiveAndUnproductiveTimeByHourUserPeriodAndApplication()
    {
        var ingvar = await server.CreateUserAsync("ingvar", password: "Ingvar-Pass-1357");
        var jorunn = await server.CreateUserAsync("jorunn", password: "Jorunn-Pass-1357");
        var team = await server.Resolve<TeamDatabase>().SaveAsync(new Team(0, "Ingvar's team", [new TeamMember(ingvar.UserId, null), new TeamMember(jorunn.UserId, null)], null), CancellationToken.None);
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        using var other = await server.SignInAsync("jorunn", "Jorunn-Pass-1357");
        // Each tuple is an id, a start and an end as day of February plus time, and an application
        // name; ingvar works 90 minutes in code and 30 in the game.
        await PostActivitiesAsync("ingvar", "Ingvar-Pass-1357", ("i1", "01T08:00", "01T09:30", "IngvarCode.exe"), ("i2", "01T09:30", "01T10:00", "IngvarGame.exe"));
        await PostActivitiesAsync("jorunn", "Jorunn-Pass-1357", ("j1", "02T10:00", "02T11:00", "IngvarCode.exe"), ("j2", "02T11:00", "02T11:15", "IngvarGame.exe"));
        await AddAssignmentsAsync(Assign("IngvarCode.exe", ProductivityType.Productive, 1, null), Assign("IngvarGame.exe", ProductivityType.Unproductive, 3, null));
        var query = new { from = "2027-02-01", to = "2027-02-02", userIds = Array.Empty<string>(), teamId = (int?)team.TeamId, daysOfWeek = "", hoursOfDay = "" };

        var report = await ServerFixture.RequestAsync(admin, "GetProductivity", query);
        // 08:00 to 09:30 gives ingvar 5400 productive seconds and 09:30 to 10:00 gives 1800
        // unproductive; jorunn has 3600 and 900.
        Assert.Equal("ingvar:5400/1800|jorunn:3600/900", Totals(report["productivityByUsers"]!));
        Assert.Equal("Ingvar's team:9000/2700", Totals(report["productivityByTeams"]!));
        // The team has 9000 productive and 2700 unproductive seconds, and 9000 / 11700 ≈ 0.769 is
        // shown as 77.
        Assert.Equal(77, report["header"]!["productivePercent"]!.GetValue<int>());
        // Each series holds hours per hour of day with the zero hours dropped; unproductive time
        // comes out negative, so ingvar's half hour from 09:30 is -0.5 at hour 9 and jorunn's
        // quarter hour is -0.25 at hour 11.
        Assert.Equal("8:1,9:0.5,10:1|9:-0.5,11:-0.25", string.Join("|", report["productivityByHour"]!["chartData"]!.AsArray()
            .Select(c => string.Join(",", c!["totalHours"]!.AsArray().Select((h, i) => (h!.GetValue<decimal>(), i)).Where(h => h.Item1 != 0).Select(h => $"{h.i}:{h.Item1.ToString("0.##", CultureInfo.InvariantCulture)}")))));
        // jorunn asking for ingvar's figures gets no rows.
        Assert.Empty((await ServerFixture.RequestAsync(other, "GetProductivity", query with { teamId = null, userIds = new[] { ingvar.UserId.ToString() } }))["productivityByUsers"]!.AsArray());

        // With only Monday allowed, the day of jorunn's activities drops out and one row with
        // ingvar's day is left; a groupByTime of 9 is refused with 400.
        var rows = (await ServerFixture.RequestAsync(admin, "GetProductivityByTime", new { query.from, query.to, query.userIds, query.teamId, groupByTime = 0, daysOfWeek = "Monday", query.hoursOfDay }))["rows"]!;
        Assert.Equal("2027-02-01:5400/1800", string.Join("|", rows.AsArray().Select(r => $"{r!["from"]}:{r["productiveTime"]!["seconds"]}/{r["unproductiveTime"]!["seconds"]}")));
        await ServerFixture.RequestAsync(admin, "GetProductivityByTime", new { query.from, query.to, query.userIds, query.teamId, groupByTime = 9, query.daysOfWeek, query.hoursOfDay }, HttpStatusCode.BadRequest);

        // The lower-case filter still keeps both applications whose names start with "Ingvar".
        var top = new { query.from, query.to, query.userIds, query.teamId, query.daysOfWeek, query.hoursOfDay, startAt = 0, filter = "ingvar", productivityTypes = new[] { "Productive", "Unproductive" } };
        Assert.Equal("IngvarCode.exe:Productive:9000|IngvarGame.exe:Unproductive:2700", Applications(await ServerFixture.RequestAsync(admin, "GetProductivityByTopApplications", top)));
        var export = await ServerFixture.PostRequestAsync(admin, "ExportProductivityByTopApplications", new { top.from, top.to, top.userIds, top.teamId, top.daysOfWeek, top.hoursOfDay, top.startAt, top.filter, top.productivityTypes, exportType = 0 });
        // The CSV starts with a byte order mark, stripped before splitting; 9000 seconds print as
        // 2:30 and 2700 as 0:45.
        Assert.Equal(["Name,Productivity,Total", "IngvarCode.exe,Productive,2:30", "IngvarGame.exe,Unproductive,0:45"],
            (await export.Content.ReadAsStringAsync()).TrimStart('\uFEFF').TrimEnd().Split(Environment.NewLine));

        // An assignment that names jorunn as assignee overrides the general one for her only: her
        // 900 seconds turn productive while ingvar's 1800 stay unproductive.
        await AddAssignmentsAsync(Assign("IngvarGame.exe", ProductivityType.Productive, null, new Assignee(AssigneeType.User, jorunn.UserId)));
        try
        {
            Assert.Equal("IngvarCode.exe:Productive:9000|IngvarGame.exe:Unproductive:1800|IngvarGame.exe:Productive:900",
                Applications(await ServerFixture.RequestAsync(admin, "GetProductivityByTopApplications", top)));
        }
        finally
        {
            // Only the user-specific assignment is removed, so the general ones keep applying in
            // the shared settings.
            await RemoveAssignmentsAsync(a => a.Key.Assignee != null && a.Key.Group.Key == "IngvarGame.exe");
        }
    }

    [Fact]
    public async Task CategoriesReportsAndTheDevicesCategoriesTimelineShowTheTimeOfEachCategory()
    {
        var kaja = await server.CreateUserAsync("kaja", password: "Kaja-Pass-1357");
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        await PostActivitiesAsync("kaja", "Kaja-Pass-1357", ("k1", "03T13:00", "03T14:00", "KajaWrite.exe"), ("k2", "03T14:00", "03T14:20", "KajaChat.exe"), ("k3", "03T14:20", "03T14:30", "KajaPlay.exe"));
        await AddAssignmentsAsync(Assign("KajaWrite.exe", null, 1, null), Assign("KajaChat.exe", null, 2, null), Assign("KajaPlay.exe", null, 3, null));
        var query = new { from = "2027-02-01", to = "2027-02-28", userIds = new[] { kaja.UserId.ToString() }, teamId = (int?)null, daysOfWeek = "", hoursOfDay = "" };

        var report = await ServerFixture.RequestAsync(admin, "GetCategoriesReport", query);
        var names = report["categories"]!.AsArray().Select(c => c!["name"]!.GetValue<string>()).ToArray();
        var kajaTimes = report["categoriesByUser"]!.AsArray().Single()!["totalTimes"]!.AsArray().Select(t => t!["seconds"]!.GetValue<long>()).ToArray();
        // Category names and times are parallel arrays, paired by index; kaja has 60 minutes of
        // Work, 20 of Communication and 10 of Entertainment.
        Assert.Equal("Communication:1200,Entertainment:600,Work:3600", string.Join(",", names.Zip(kajaTimes).Where(c => c.Second > 0).Select(c => $"{c.First}:{c.Second}")));
        // The display order holds indexes into the category names; here the three used categories
        // appear largest time first.
        Assert.Equal(["Work", "Communication", "Entertainment"], report["chartCategoryDisplayOrder"]!.AsArray().Take(3).Select(i => names[i!.GetValue<int>()]));

        // Grouping 2 puts the whole range into one row, and the hours filter "14-15" drops the
        // Work hour that ends at 14:00.
        var byTime = await ServerFixture.RequestAsync(admin, "GetCategoriesByTime", new { query.from, query.to, query.userIds, query.teamId, groupByTime = 2, query.daysOfWeek, hoursOfDay = "14-15" });
        var row = byTime["rows"]!.AsArray().Single()!;
        Assert.Equal("2027-02-01..2027-02-28:Communication:1200,Entertainment:600", $"{row["from"]}..{row["to"]}:" + string.Join(",",
            names.Zip(row["totalTimes"]!.AsArray().Select(t => t!["seconds"]!.GetValue<long>())).Where(c => c.Second > 0).Select(c => $"{c.First}:{c.Second}")));

        // Category ids 1 and 2 limit the list to the Work and Communication applications; with
        // null all three come back.
        var top = new { query.from, query.to, query.userIds, query.teamId, query.daysOfWeek, query.hoursOfDay, startAt = 0, filter = "kaja", categoryIds = new[] { 1, 2 } };
        Assert.Equal("KajaWrite.exe:Work:3600|KajaChat.exe:Communication:1200", string.Join("|", (await ServerFixture.RequestAsync(admin, "GetCategoriesByTopApplications", top))["items"]!.AsArray()
            .Select(i => $"{i!["name"]}:{i["categoryName"]}:{i["totalTime"]!["seconds"]}")));
        Assert.Equal(3, (await ServerFixture.RequestAsync(admin, "GetCategoriesByTopApplications", top with { categoryIds = (int[]?)null }))["items"]!.AsArray().Count);
        var export = await ServerFixture.PostRequestAsync(admin, "ExportCategoriesByTopApplications", new { top.from, top.to, top.userIds, top.teamId, top.daysOfWeek, top.hoursOfDay, top.startAt, top.filter, top.categoryIds, exportType = 1 });
        // Export type 1 returns a file that starts with the ZIP signature "PK".
        Assert.Equal("PK", System.Text.Encoding.ASCII.GetString((await export.Content.ReadAsByteArrayAsync())[..2]));

        // The key joins the categories timeline name with the device id set by the header in
        // PostActivitiesAsync; a bare device id is refused with 400.
        var timeline = (await ServerFixture.RequestAsync(admin, "GetProductivityAndCategoriesActivities", new { timelineKey = "CyveTor/Categories:kaja-pc", date = "2027-02-03" }))["timeline"]!;
        Assert.Equal("Work 13:00-14:00|Communication 14:00-14:20|Entertainment 14:20-14:30", string.Join("|", timeline["activities"]!.AsArray()
            .Select(a => $"{a!["name"]} {a["startTime"]!.GetValue<string>()[11..16]}-{a["endTime"]!.GetValue<string>()[11..16]}")));
        await ServerFixture.RequestAsync(admin, "GetProductivityAndCategoriesActivities", new { timelineKey = "kaja-pc", date = "2027-02-03" }, HttpStatusCode.BadRequest);
    }

    private async Task PostActivitiesAsync(string username, string password, params (string Id, string Start, string End, string Name)[] activities)
    {
        using var client = await server.SignInAsync(username, password);
        // The header places the posted timeline on the device "{username}-pc", which the
        // categories timeline key refers to.
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", $"{username}-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = $"{username}-apps", name = "Apps", schema = new { name = "Application" } });
        // A start such as "01T08:00" becomes 2027-02-01T08:00:00Z.
        await ServerFixture.V3PostAsync(client, $"api/timelines/{username}-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = activities.Select(a => new { entityId = a.Id, values = new { start = $"2027-02-{a.Start}:00Z", end = $"2027-02-{a.End}:00Z", name = a.Name } })
        });
    }

    /// <summary>
    /// A null assignee makes the assignment apply to every user; either the productivity type or
    /// the category may be left null.
    /// </summary>
    private static Assignment Assign(string application, ProductivityType? productivityType, int? categoryId, Assignee? assignee) =>
        new(new AssignmentKey(new AssignmentGroup(AssignmentGroupType.Application, application), assignee), new AssignmentValue(productivityType, categoryId));

    private async Task AddAssignmentsAsync(params Assignment[] assignments)
    {
        using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        // New assignments are added to the stored ones, starting from an empty list when none are
        // stored yet.
        updater.SetProductivityAssignments([.. updater.Get<Assignment[]?>("productivity.assignments") ?? [], .. assignments]);
        await updater.CommitAsync();
    }

    private async Task RemoveAssignmentsAsync(Func<Assignment, bool> remove)
    {
        using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        updater.SetProductivityAssignments((updater.Get<Assignment[]?>("productivity.assignments") ?? []).Where(a => !remove(a)).ToArray());
        await updater.CommitAsync();
    }

    private static string Totals(JsonNode items) =>
        string.Join("|", items.AsArray().Select(i => $"{i!["name"]}:{i["productiveTime"]!["seconds"]}/{i["unproductiveTime"]!["seconds"]}"));

    private static string Applications(JsonNode answer) =>
        string.Join("|", answer["items"]!.AsArray().Select(i => $"{i!["name"]}:{i["productivityType"]}:{i["totalTime"]!["seconds"]}"));
}
