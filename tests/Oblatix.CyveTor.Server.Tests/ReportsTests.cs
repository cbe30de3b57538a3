/*
 * Checks report requests of the UI API against users created per test. It covers the team overview
 * and timeline list, attendance counts and their CSV export, tag colour changes done in the
 * background, and the title of the usage page. Each test posts application activities through the
 * V3 timeline API, with the device set in the environment header. It then asks
 * ServerFixture.RequestAsync or PostRequestAsync for reports, both as the admin and as ordinary
 * users, so the numbers and who may see them are checked together.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Shared.Teams;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class ReportsTests(ServerFixture server)
{
    [Fact]
    public async Task OverviewAndAllTimelinesShowTheTeamsDayWithStopwatchesToThoseWhoMaySeeIt()
    {
        var gorm = await server.CreateUserAsync("gorm", password: "Gorm-Pass-1357");
        var hilde = await server.CreateUserAsync("hilde", password: "Hilde-Pass-1357");
        // Gorm and Hilde are plain members of the team, and the team id returned by SaveAsync
        // scopes the reports below.
        var team = await server.Resolve<TeamDatabase>().SaveAsync(new Team(0, "Gorm's team", [new TeamMember(gorm.UserId, null), new TeamMember(hilde.UserId, null)], null), CancellationToken.None);
        using var client = await server.SignInAsync("gorm", "Gorm-Pass-1357");
        using var other = await server.SignInAsync("hilde", "Hilde-Pass-1357");
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "gorm-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = "gorm-apps", name = "Apps", schema = new { name = "Application" } });
        // Three Editor activities: 08:00-09:00, 09:30-12:00 and 11:00-11:30, the last lying inside
        // the second.
        await ServerFixture.V3PostAsync(client, "api/timelines/gorm-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { ("g1", "08:00", "09:00"), ("g2", "09:30", "12:00"), ("g3", "11:00", "11:30") }
                .Select(a => new { entityId = a.Item1, values = new { start = $"2027-03-02T{a.Item2}:00Z", end = $"2027-03-02T{a.Item3}:00Z", name = "Editor" } })
        });
        // A stopwatch started half an hour ago with the tag Support must appear in the user's
        // stopwatch list on the overview.
        await ServerFixture.V3PostAsync(client, "api/clientState", new { stopwatchState = new { startTime = DateTimeOffset.UtcNow.AddMinutes(-30), tags = "Support", notes = "call" } });
        var day = new { dayDate = "2027-03-02", teamId = team.TeamId };

        var user = (await ServerFixture.RequestAsync(admin, "GetOverviewReport", day))["users"]!.AsArray().Single()!;
        // 28800 and 43200 are 8 and 12 hours in seconds, the first start and the last end. 14400
        // is their difference, and 1800 is the half-hour gap from 09:00 to 09:30; the overlapping
        // 11:00-11:30 adds nothing.
        Assert.Equal((gorm.UserId.ToString(), 28800, 43200, 14400, 1800), (user["userId"]!.GetValue<string>(), user["startTime"]!.GetValue<int>(), user["endTime"]!.GetValue<int>(),
            user["duration"]!.GetValue<int>(), user["awayDuringWork"]!.GetValue<int>()));
        Assert.Equal("Support", user["stopwatch"]![0]!["tags"]!.GetValue<string>());
        Assert.Equal(["Present"], user["userStatus"]!.AsArray().Select(s => s!.GetValue<string>()));
        // Hilde belongs to the same team but gets no users back, so a plain member does not see
        // the team's overview.
        Assert.Empty((await ServerFixture.RequestAsync(other, "GetOverviewReport", day))["users"]!.AsArray());

        // The admin sees Gorm's Application timeline. Hilde sees none for the team, and a date
        // without activity gives none even for the admin.
        Assert.Equal("gorm:gorm-apps", Timelines(await ServerFixture.RequestAsync(admin, "GetAllTimelines", new { timelineTypes = new[] { "Application" }, teamId = team.TeamId, date = "2027-03-02" })));
        Assert.Equal("", Timelines(await ServerFixture.RequestAsync(other, "GetAllTimelines", new { teamId = team.TeamId, date = "2027-03-02" })));
        Assert.Equal("", Timelines(await ServerFixture.RequestAsync(admin, "GetAllTimelines", new { userIds = new[] { gorm.UserId.ToString() }, date = "2020-01-01" })));
    }

    [Fact]
    public async Task AttendanceCountsActiveAbsentLeaveAndWorkFreeDaysAndExportsEachDaysStatus()
    {
        var ivar = await server.CreateUserAsync("ivar", password: "Ivar-Pass-1357");
        using var client = await server.SignInAsync("ivar", "Ivar-Pass-1357");
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "ivar-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = "ivar-apps", name = "Apps", schema = new { name = "Application" } });
        // Activities fall on Monday 2, Tuesday 3 and Saturday 7 November 2026, with the Tuesday
        // one running from 07:00 to 09:00.
        await ServerFixture.V3PostAsync(client, "api/timelines/ivar-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { ("i1", "02T08:00", "02T16:00"), ("i2", "03T07:00", "03T09:00"), ("i3", "07T10:00", "07T11:00") }
                .Select(a => new { entityId = a.Item1, values = new { start = $"2026-11-{a.Item2}:00Z", end = $"2026-11-{a.Item3}:00Z", name = "Editor" } })
        });
        // Leave for the whole of Thursday 5 November.
        await ServerFixture.RequestAsync(client, "EditLeave", new { from = "2026-11-05", to = "2026-11-05", typeId = 1, dayFractionType = "Entire", timestamp = "" });
        var week = new { from = "2026-11-02", to = "2026-11-08", userIds = new[] { ivar.UserId.ToString() } };

        var item = (await ServerFixture.RequestAsync(admin, "GetAttendanceReports", new { week.from, week.to, week.userIds, groupBy = 0 }))["items"]!.AsArray().Single()!;
        // Traced for that week: Monday and Tuesday are active (2), Wednesday and Friday absent
        // (2), Saturday active though work-free (1) and Thursday on leave (1), out of 5 workdays.
        Assert.Equal("2|2|1|1|5", $"{item["activeWorkdayCount"]}|{item["absentWorkdayCount"]}|{item["activeWorkFreeDayCount"]}|{item["leaveWorkdaysCount"]}|{item["totalWorkdayCount"]}");
        // With hoursOfDay 7-8 only Tuesday counts as active, since Monday's activity starts at
        // 08:00.
        var morning = (await ServerFixture.RequestAsync(admin, "GetAttendanceReports", new { week.from, week.to, week.userIds, groupBy = 1, hoursOfDay = "7-8" }))["items"]![0]!;
        Assert.Equal(1, morning["activeWorkdayCount"]!.GetValue<int>());

        var export = await ServerFixture.PostRequestAsync(admin, "AttendanceExportUserDetails", new { week.from, week.to, week.userIds, groupBy = 1, attendanceFilter = "1", exportType = "Csv" });
        // The BOM is stripped and CR trimmed from each line. rows[1..4] are the three data rows
        // after the header, and column 2 holds each day's status, matching Monday, Tuesday and
        // Wednesday.
        var rows = (await export.Content.ReadAsStringAsync()).TrimStart('\uFEFF').Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(r => r.TrimEnd('\r').Split(',')).ToArray();
        Assert.Equal(["Active", "Active", "Absent"], rows[1..4].Select(r => r[2]));
        // A Pdf export of the same request is answered with status 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await ServerFixture.PostRequestAsync(admin, "AttendanceExportUserDetails", new { week.from, week.to, week.userIds, groupBy = 1, exportType = "Pdf" })).StatusCode);

        // Under Month grouping of several users, each row counts its own user's leave, not the team's.
        var ivrun = await server.CreateUserAsync("ivrun", password: "Ivrun-Pass-1357");
        var team = await server.Resolve<TeamDatabase>().SaveAsync(new Team(0, "Ivar's team", [new TeamMember(ivar.UserId, null), new TeamMember(ivrun.UserId, null)], null), CancellationToken.None);
        using var ivrunClient = await server.SignInAsync("ivrun", "Ivrun-Pass-1357");
        ivrunClient.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "ivrun-pc");
        await ServerFixture.V3PostAsync(ivrunClient, "api/timelines", new { timelineKey = "ivrun-apps", name = "Apps", schema = new { name = "Application" } });
        await ServerFixture.V3PostAsync(ivrunClient, "api/timelines/ivrun-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { new { entityId = "j1", values = new { start = "2026-11-03T08:00:00Z", end = "2026-11-03T12:00:00Z", name = "Editor" } } }
        });
        // Ivrun has one active Tuesday and no leave, so that row counts 0 while Ivar's keeps his
        // 1. The rows are sorted before joining, so their order does not matter.
        var month = (await ServerFixture.RequestAsync(admin, "GetAttendanceReports", new { week.from, week.to, userIds = new[] { ivar.UserId.ToString(), ivrun.UserId.ToString() }, groupBy = 1 }))["items"]!.AsArray();
        Assert.Equal("ivar:1|ivrun:0", string.Join("|", month.Select(i => $"{i!["groupName"]}:{i["leaveWorkdaysCount"]}").Order()));
        // A team's export by user gives each member's days.
        var teamExport = await ServerFixture.PostRequestAsync(admin, "AttendanceExportUserDetails", new { week.from, week.to, teamId = team.TeamId, userIds = Array.Empty<string>(), groupBy = 0, attendanceFilter = "1", exportType = "Csv" });
        // Skip(1) drops the header line and column 0 names the user. With userIds empty, the team
        // id alone must bring in both members.
        Assert.Equal(["ivar", "ivrun"], (await teamExport.Content.ReadAsStringAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(r => r.Split(',')[0]).Distinct().Order());
    }

    [Fact]
    public async Task ChangeTagColorColoursTheUsersTagInTheBackgroundAndReportsAnUnknownTag()
    {
        await server.CreateUserAsync("jarl", password: "Jarl-Pass-1357");
        using var client = await server.SignInAsync("jarl", "Jarl-Pass-1357");
        using (var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword))
        {
            await ServerFixture.SetTagListAsync(admin);
        }

        var tag = new
        {
            timeIntervals = new[] { new { start = "2027-04-05T09:00:00", end = "2027-04-05T10:00:00" } }, tagCombination = "Jarl design", isBillable = false, notes = "", eachDay = false,
            onlyWeekdays = false, date = "2027-04-05"
        };
        // Saving the same tag again returns its timeline, whose first group is the tag, so each
        // call also reads the tag's current colour.
        async Task<JsonNode> GroupAsync() => (await ServerFixture.RequestAsync(client, "SaveTag", tag))["timeline"]!["groups"]![0]!;
        var group = await GroupAsync();
        // A newly saved tag starts with the colour #9E9E9E.
        Assert.Equal("#9E9E9E", group["color"]!.GetValue<string>());

        // The colour change is applied in the background, so the request can return before the
        // group shows the new colour. The second request names an id with no tag behind it, which
        // must end as an Error notification.
        await ServerFixture.RequestAsync(client, "ChangeTagColor", new { commonId = int.Parse(group["id"]!.GetValue<string>()), newColor = "#FF8800" });
        await ServerFixture.RequestAsync(client, "ChangeTagColor", new { commonId = 12345, newColor = "#000000" });
        // Polls up to 50 times with 100 ms pauses, about 5 seconds in all, until both the colour
        // and the error notification appear. The || short-circuits, so notifications are fetched
        // only once the colour has changed.
        for (var i = 0; i < 50 && ((await GroupAsync())["color"]!.GetValue<string>() != "#FF8800" || !(await client.GetStringAsync("ui-api/notifications")).Contains("\"Error\"")); i++)
        {
            await Task.Delay(100);
        }

        // The checks are repeated after the loop so that a timeout fails with a clear assertion.
        Assert.Equal("#FF8800", (await GroupAsync())["color"]!.GetValue<string>());
        Assert.Contains("\"state\":\"Error\"", await client.GetStringAsync("ui-api/notifications"));
    }

    [Fact]
    public async Task UsageTitleNamesTheApplicationGroupsOfTheKeysWhateverTheirCasing()
    {
        await server.CreateUserAsync("kelda", password: "Kelda-Pass-1357");
        using var client = await server.SignInAsync("kelda", "Kelda-Pass-1357");
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "kelda-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = "kelda-apps", name = "Apps", schema = new { name = "Application" } });
        await ServerFixture.V3PostAsync(client, "api/timelines/kelda-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { new { entityId = "k1", values = new { start = "2027-05-03T08:00:00Z", end = "2027-05-03T09:00:00Z", name = "KeldaWriter" } } }
        });

        // Keys match whatever their casing, so keldawriter names KeldaWriter. %2C decodes to a
        // comma, and keys that match no group add nothing to the title.
        Assert.Equal("""{"title":"KeldaWriter"}""", await client.GetStringAsync("ui-api/analytics/usageSingle/getTitle?type=1&groupKeys=keldawriter,no%2Csuch"));
        // A client without a sign-in gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.CreateClient().GetAsync("ui-api/analytics/usageSingle/getTitle?type=1&groupKeys=keldawriter")).StatusCode);
    }

    /// <summary>
    /// Flattens every user's timelines to username:timelineKey pairs joined by |, giving an empty
    /// string when nothing is listed.
    /// </summary>
    private static string Timelines(JsonNode answer) => string.Join("|", answer["users"]!.AsArray().SelectMany(u => u!["timelines"]!.AsArray().Select(t => $"{u["username"]}:{t!["timelineKey"]}")));
}
