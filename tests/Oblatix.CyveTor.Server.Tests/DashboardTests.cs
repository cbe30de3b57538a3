/*
 * Checks the personal day dashboard for one user and device. An empty day gives no todayData, and
 * an impossible date is a bad request. The test then loads four application activities, tags one
 * hour and turns expected work hours on globally, then compares each dashboard section with
 * figures worked out from those intervals. The finally block sets the global setting back to off
 * with 8 hours, because every test shares the server.
 */
using System.Net;
using Oblatix.CyveTor.Shared.AppSettings;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class DashboardTests(ServerFixture server)
{
    [Fact]
    public async Task PersonalDashboardSumsTheDaysActivityUntaggedTimeMonthAndWeek()
    {
        await server.CreateUserAsync("eskil", password: "Eskil-Pass-1357");
        using var client = await server.SignInAsync("eskil", "Eskil-Pass-1357");
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "eskil-pc");
        var day = new { date = "2027-02-04" };
        Assert.Null((await ServerFixture.RequestAsync(client, "GetPersonalDayWorkSummaryDashboard", day))["todayData"]);
        await ServerFixture.RequestAsync(client, "GetPersonalDayWorkSummaryDashboard", new { date = "2027-02-30" }, HttpStatusCode.BadRequest);

        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = "eskil-apps", name = "Apps", schema = new { name = "Application" } });
        // e1 and e2 overlap, e3 comes later the same day, and e4 is one hour a month earlier.
        await ServerFixture.V3PostAsync(client, "api/timelines/eskil-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { ("e1", "02-04T09:00", "02-04T10:00"), ("e2", "02-04T09:30", "02-04T10:00"), ("e3", "02-04T10:30", "02-04T11:00"), ("e4", "01-04T09:00", "01-04T10:00") }
                .Select(a => new { entityId = a.Item1, values = new { start = $"2027-{a.Item2}:00Z", end = $"2027-{a.Item3}:00Z", name = "Editor" } })
        });
        // Tags the hour from 09:00 to 10:00, which splits the day's active time into tagged and
        // untagged parts.
        await ServerFixture.RequestAsync(client, "SearchTagSelectedAs", new
        {
            timeIntervals = new[] { new { start = "2027-02-04T09:00:00+00:00", end = "2027-02-04T10:00:00+00:00" } }, tagCombination = "Eskil work", isBillable = false, notes = "",
            tagMode = "Overwrite"
        });
        using (var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.SetWorkTimeExpectedWorkHours(new ExpectedWorkHoursSettings(true, 7.5));
            await updater.CommitAsync();
        }

        try
        {
            var dashboard = await ServerFixture.RequestAsync(client, "GetPersonalDayWorkSummaryDashboard", day);
            // Active time is the union of the day's intervals: 09:00-10:00 already covers e2, and
            // e3 adds 30 minutes, giving 5400 s. Start and end are 9 h and 11 h after midnight
            // (32400 and 39600 s), and 7.5 expected hours give 27000 s.
            Assert.Equal("""{"date":"2027-02-04","activeSeconds":5400,"startTime":32400,"endTime":39600,"expectedSeconds":27000}""", dashboard["todayData"]!.ToJsonString());
            // This month holds the day's 5400 s; last month holds only e4's 3600 s.
            Assert.Equal((5400, 3600), (dashboard["monthlyComparisonData"]!["thisMonthActiveSeconds"]!.GetValue<int>(), dashboard["monthlyComparisonData"]!["lastMonthActiveSeconds"]!.GetValue<int>()));
            // The tagged hour is 3600 s, which leaves 5400 - 3600 = 1800 s untagged.
            Assert.Equal("""{"untaggedSeconds":1800,"taggedSeconds":3600}""", dashboard["untaggedTimeData"]!.ToJsonString());
            // Seven days end on the chosen day, and only that day has activity.
            Assert.Equal("0,0,0,0,0,0,5400", string.Join(",", dashboard["workHistoryData"]!["days"]!.AsArray().Select(d => d!["activeSeconds"])));
            Assert.True(dashboard["settings"]!["expectedWorkHoursEnabled"]!.GetValue<bool>());
        }
        finally
        {
            using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
            updater.SetWorkTimeExpectedWorkHours(new ExpectedWorkHoursSettings(false, 8));
            await updater.CommitAsync();
        }
    }
}
