/*
 * Tests timesheets built from tagged time: grouping, totals, rounding, filters, clipboard text,
 * CSV and Excel export, saved timesheets, and timesheet e-mails that are saved, test-sent or sent
 * on schedule. One test checks Schedule's next-slot arithmetic directly. UserWithTagsAsync gives a
 * fresh user three intervals on 2027-01-11 and 2027-01-12: Design 1:30, billable Coding 0:20, and
 * Project B 0:50. Most expected strings follow from those intervals. The e-mail tests point the
 * global mail settings at a local SmtpReceiver, then decode the attachment from the raw mail text.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Time;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class TimesheetTests(ServerFixture server)
{
    [Fact]
    public async Task TimesheetsGroupTotalRoundFilterCopyAndExportTheUsersTags()
    {
        using var client = await UserWithTagsAsync("lotta");
        // The shared from, to and filter values are reused below through projection initialisers,
        // which also keep the JSON property names.
        var day = new { from = "2027-01-11", to = "2027-01-12", filter = "" };

        var byTags = await ServerFixture.RequestAsync(client, "GenerateTimesheet", new { day.from, day.to, day.filter, groupBy = new[] { "FirstLevelTags", "SecondLevelTags" }, totalBy = "Day", includeNotes = true });
        Assert.Equal("Tag 1|Tag 2|2027-01-11|2027-01-12|Total|Notes", string.Join("|", byTags["timesheet"]!["headers"]!.AsArray().Select(h => h!["value"]!.GetValue<string>())));
        // Project B has no second-level tag, so its Tag 2 cell is blank. The Total row adds 1:30
        // and 0:20 to get 1:50 on the first day, and 0:50 on the second day, for 2:40 in all.
        Assert.Equal("Project A|Coding|0:20|0:00|0:20|bug 42;Project A|Design|1:30|0:00|1:30|sketch;Project B||0:00|0:50|0:50|;Total||1:50|0:50|2:40|", Rows(byTags));

        // With KeepSameTotal and whole hours, the 2:40 total becomes 3:00. The rows are still
        // whole hours that add up to it: Design 2:00, Project B 1:00 and Coding 0:00.
        Assert.Equal("Project A, Coding|0:00;Project A, Design|2:00;Project B|1:00;Total|3:00", Rows(await GenerateAsync(client, "KeepSameTotal", 3600, "")));
        // Top with 900 seconds rounds up to quarter hours: 0:20 becomes 0:30, 0:50 becomes 1:00,
        // and 1:30 stays. includeNotRounded adds the unrounded value in brackets.
        Assert.Equal("Project A, Coding|0:30 (0:20);Project A, Design|1:30 (1:30);Project B|1:00 (0:50);Total|3:00 (2:40)", Rows(await GenerateAsync(client, "Top", 900, "", notRounded: true)));
        // The filter "project -design" removes the Design row. Nearest half hour turns 0:20 into
        // 0:30 and 0:50 into 1:00.
        Assert.Equal("Project A, Coding|0:30;Project B|1:00;Total|1:30", Rows(await GenerateAsync(client, "Nearest", 1800, "project -design")));
        // An accuracy of 0 turns rounding off through GenerateAsync. onlyBillable leaves only
        // Coding, the one billable interval.
        Assert.Equal("Project A, Coding|0:20;Total|0:20", Rows(await GenerateAsync(client, "Nearest", 0, "", onlyBillable: true)));
        // A filter that matches no tag gives a null timesheet, not an empty one.
        Assert.Null((await GenerateAsync(client, "Nearest", 0, "nothing"))["timesheet"]);

        // Here groupBy is a comma-separated string, and the copied text is tab-separated with one
        // line per day and tag combination.
        var text = await ServerFixture.RequestAsync(client, "CopyTimeSheetToClipboard", new { day.from, day.to, day.filter, groupBy = "Days, AllTags", totalBy = "All" });
        Assert.Equal(["Day\tTags\tTotal", "2027-01-11\tProject A, Coding\t0:20", "2027-01-11\tProject A, Design\t1:30", "2027-01-12\tProject B\t0:50"], text["text"]!.GetValue<string>().Split(Environment.NewLine));
        // An unknown grouping name such as Weather ends in a 500.
        await ServerFixture.RequestAsync(client, "CopyTimeSheetToClipboard", new { day.from, day.to, day.filter, groupBy = "Days, Weather", totalBy = "All" }, HttpStatusCode.InternalServerError);

        // exportType 0 gives CSV. Cells that contain a comma are quoted, and the leading byte
        // order mark is trimmed before comparing.
        var csv = await ServerFixture.PostRequestAsync(client, "ExportTimesheet", new { day.from, day.to, day.filter, groupBy = "AllTags", totalBy = "Day", exportType = 0 });
        Assert.Equal(["Tags,2027-01-11,2027-01-12,Total", "\"Project A, Coding\",0:20,0:00,0:20", "\"Project A, Design\",1:30,0:00,1:30", "Project B,0:00,0:50,0:50", "Total,1:50,0:50,2:40"],
            (await csv.Content.ReadAsStringAsync()).TrimStart('\uFEFF').TrimEnd().Split(Environment.NewLine));
        var excel = await ServerFixture.PostRequestAsync(client, "ExportTimesheet", new { day.from, day.to, day.filter, groupBy = "AllTags", totalBy = "Day", exportType = 1 });
        // exportType 1 returns a zip container, so the file starts with the ZIP signature "PK".
        Assert.Equal("PK", Encoding.ASCII.GetString((await excel.Content.ReadAsByteArrayAsync())[..2]));
        // Exporting a range with no tagged time ends in a 500.
        await ServerFixture.RequestAsync(client, "ExportTimesheet", new { from = "2020-01-01", to = "2020-01-02", day.filter, groupBy = "AllTags", totalBy = "Day", exportType = 0 }, HttpStatusCode.InternalServerError);
    }

    [Fact]
    public async Task SavedTimesheetsReplaceTheirNamesakeAndAreTheOwnersToListAndDelete()
    {
        await server.CreateUserAsync("magnus", password: "Magnus-Pass-1357");
        using var client = await server.SignInAsync("magnus", "Magnus-Pass-1357");
        using var other = await UserWithTagsAsync("nanna");
        // The blank entry in dataFromIds is dropped on save, and the numeric totalBy 1 reads back
        // as "Day", as the assertions below show.
        object Timesheet(string filter) => new
        {
            timesheetName = "Weekly", from = "2027-01-11", to = "2027-01-17", dataFrom = "users", dataFromIds = new[] { "1", " " }, totalBy = 1, groupBy = new[] { "AllTags", "Days" },
            enableRounding = true, roundAccuracy = 900, roundType = "Top", filter
        };

        Assert.Equal("Weekly", (await ServerFixture.RequestAsync(client, "SaveTimesheet", Timesheet("-design")))["timesheet"]!["name"]!.GetValue<string>());
        // Saving again under the same name replaces the first timesheet. Only one remains, with
        // the newer filter and a timestamp of "2".
        await ServerFixture.RequestAsync(client, "SaveTimesheet", Timesheet("coding"));
        var saved = (await ServerFixture.RequestAsync(client, "GetSavedTimesheetData", new { }))["timesheets"]!.AsArray().Single()!;
        Assert.Equal(("coding", "2", "Day", "AllTags,Days", "Top", "1"), (saved["filter"]!.GetValue<string>(), saved["timestamp"]!.GetValue<string>(), saved["totalBy"]!.GetValue<string>(),
            string.Join(",", saved["groupBy"]!.AsArray().Select(g => g!.GetValue<string>())), saved["roundType"]!.GetValue<string>(), string.Join(",", saved["dataFromIds"]!.AsArray().Select(i => i!.GetValue<string>()))));

        Assert.Empty((await ServerFixture.RequestAsync(other, "GetSavedTimesheetData", new { }))["timesheets"]!.AsArray());
        // Another user's delete request leaves magnus's timesheet in place, as the count that
        // follows shows.
        await ServerFixture.RequestAsync(other, "DeleteTimesheet", new { timesheetId = saved["timesheetId"]!.GetValue<int>() });
        // A timesheet id that is not a number is refused with 400.
        await ServerFixture.RequestAsync(client, "DeleteTimesheet", new { timesheetId = "first" }, HttpStatusCode.BadRequest);
        Assert.Single((await ServerFixture.RequestAsync(client, "GetSavedTimesheetData", new { }))["timesheets"]!.AsArray());
        await ServerFixture.RequestAsync(client, "DeleteTimesheet", new { timesheetId = saved["timesheetId"]!.GetValue<int>() });
        Assert.Empty((await ServerFixture.RequestAsync(client, "GetSavedTimesheetData", new { }))["timesheets"]!.AsArray());
    }

    [Fact]
    public async Task TimesheetEmailsAreSavedListedDeletedAndATestOneArrivesWithItsFile()
    {
        using var receiver = new SmtpReceiver();
        await UseReceiverAsync(receiver);
        using var client = await UserWithTagsAsync("oskar");

        await ServerFixture.RequestAsync(client, "SaveTimesheetEmail", new { timesheetEmailToSave = Email(null, "Week", "LastWeek", 480) });
        // Saving the same name twice does not replace the first entry. The second gets the name
        // "Week (1)".
        await ServerFixture.RequestAsync(client, "SaveTimesheetEmail", new { timesheetEmailToSave = Email(null, "Week", "LastWeek", 480) });
        var saved = await ServerFixture.RequestAsync(client, "GetSavedTimesheetEmails", new { });
        Assert.True(saved["mailingEnabled"]!.GetValue<bool>());
        Assert.Equal(["Week", "Week (1)"], saved["timesheetEmails"]!.AsArray().Select(e => e!["name"]!.GetValue<string>()));
        var id = saved["timesheetEmails"]![1]!["id"]!.GetValue<string>();
        // Passing an existing id updates that entry in place instead of adding a new one.
        await ServerFixture.RequestAsync(client, "SaveTimesheetEmail", new { timesheetEmailToSave = Email(id, "Month", "LastMonth", 540) });
        await ServerFixture.RequestAsync(client, "DeleteTimesheetEmail", new { timesheetEmailId = saved["timesheetEmails"]![0]!["id"]!.GetValue<string>() });
        var left = (await ServerFixture.RequestAsync(client, "GetSavedTimesheetEmails", new { }))["timesheetEmails"]!.AsArray().Single()!;
        Assert.Equal((id, "Month", "LastMonth", 540), (left["id"]!.GetValue<string>(), left["name"]!.GetValue<string>(), left["dateRange"]!.GetValue<string>(), left["at"]!["totalMinutes"]!.GetValue<int>()));

        // Client-Time fixes "now" at Monday 2027-01-18, so LastWeek covers Monday 11 to Sunday 17
        // January, as the subject shows.
        client.DefaultRequestHeaders.Add("Client-Time", "2027-01-18T09:00:00.0000000+00:00");
        await ServerFixture.RequestAsync(client, "SendTestTimesheetEmail", new { timesheetEmailReport = Email(null, "Test sheet", "LastWeek", 480) });
        var mail = await receiver.WaitForMailAsync("Subject: Test sheet: week Mon, Jan 11, 2027 - Sun, Jan 17, 2027");
        Assert.Contains("To: oskar@example.test", mail);
        // The CSV has one column for each day of that week, and only its first two lines are
        // compared. The Coding row comes first, with its 0:20 on the Monday.
        Assert.Equal(["Tags,2027-01-11,2027-01-12,2027-01-13,2027-01-14,2027-01-15,2027-01-16,2027-01-17,Total", "\"Project A, Coding\",0:20,0:00,0:00,0:00,0:00,0:00,0:00,0:20"],
            Attachment(mail, "Timesheet report.csv").Split('\n').Take(2));
        // An unknown dateRange such as Fortnight ends in a 500.
        await ServerFixture.RequestAsync(client, "SendTestTimesheetEmail", new { timesheetEmailReport = Email(null, "Test sheet", "Fortnight", 480) }, HttpStatusCode.InternalServerError);
    }

    [Fact]
    public async Task ASavedTimesheetEmailIsSentByItsScheduleWhenItFallsDue()
    {
        using var receiver = new SmtpReceiver();
        await UseReceiverAsync(receiver);
        var pernilla = await server.CreateUserAsync("pernilla", password: "Pernilla-Pass-1357");
        using var client = await server.SignInAsync("pernilla", "Pernilla-Pass-1357");
        var timeZone = server.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().GetTimeZoneInfoOrLocal();
        // The schedule is read in the server's configured time zone, so "now" is taken in that
        // zone too.
        var now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
        await TagAsync(client, now.Date.ToString("yyyy-MM-dd"), "00:00", "00:45", "Planning");
        // The schedule is set to the next whole minute at least five seconds away, wrapping at
        // midnight. For example, 10:15:20 gives 616 (10:16), and 23:59:30 gives 1440, which wraps
        // to 0.
        var at = (int)(now.AddSeconds(5).TimeOfDay.TotalMinutes + 1) % 1440;

        // When the minute wraps past midnight, the mail goes out on the next day. Yesterday then
        // still covers the day the tag was saved on.
        await ServerFixture.RequestAsync(client, "SaveTimesheetEmail", new { timesheetEmailToSave = Email(null, "Daily sheet", at < now.TimeOfDay.TotalMinutes ? "Yesterday" : "Today", at, "Daily") });

        // The scheduled minute may be more than one wait away, so repeated timeouts are allowed.
        var mail = await WaitLongForMailAsync(receiver, "Subject: Daily sheet:");
        Assert.Contains("To: oskar@example.test, pernilla@example.test", mail);
        Assert.StartsWith("Tags,Total", Attachment(mail, "Timesheet report.csv"));
        TimesheetEmailReportingState[]? states = null;
        // The reporting state is polled, up to 50 times at 100 ms intervals, as it may be written
        // after the mail has arrived.
        for (var i = 0; i < 50 && states == null; i++, await Task.Delay(100))
        {
            states = server.Resolve<GlobalAppSettings>().GetSnapshot(SettingsScopes.User(pernilla.UserId)).GetEmailTimesheetReportingState();
        }

        var state = states!.Single();
        // The last scheduled time, converted back to the server's zone, must land on the chosen
        // minute.
        Assert.Equal(at, (int)TimeZoneInfo.ConvertTimeFromUtc(state.LastReportScheduledUtcTime!.Value, timeZone).TimeOfDay.TotalMinutes);
    }

    [Fact]
    public void ScheduleGivesItsNextSlotOrTheLatestOneMissed()
    {
        var utc = TimeZoneInfo.Utc;
        // Covers a Monday and Friday slot at 08:00, a monthly slot on day 31 at 18:30, and a
        // yearly slot on 29 February at midnight built from settings.
        var weekdays = new Schedule(ScheduleFrequency.Weekly, null, null, new HashSet<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday }, new TimeOnlyMinutes(8 * 60));
        var monthly = new Schedule(ScheduleFrequency.Monthly, null, 31, new HashSet<DayOfWeek>(), new TimeOnlyMinutes(18 * 60 + 30));
        var yearly = Schedule.CreateFromSettings(new ScheduleSettings("yearly", 2, 29, null, new TimeOnlyMinutes(0)));
        DateTime Utc(string time) => DateTime.Parse(time + "Z").ToUniversalTime();
        DateTime Next(Schedule schedule, string last, string now) => schedule.GetNextScheduledUtcTime(Utc(last), (DateTimeSeconds)Utc(now), utc);

        // After the Monday 11 January slot, with now at 09:00 the same day, the next slot is
        // Friday 15 January.
        Assert.Equal(Utc("2027-01-15T08:00:00"), Next(weekdays, "2027-01-11T08:00:00", "2027-01-11T09:00:00"));
        // With now on Wednesday 27 January, both 22 and 25 January have been missed. The latest
        // missed slot, Monday 25 January, is returned instead of a future one.
        Assert.Equal(Utc("2027-01-25T08:00:00"), Next(weekdays, "2027-01-11T08:00:00", "2027-01-27T12:00:00"));
        // Day 31 does not exist in February, so the monthly slot falls on 28 February.
        Assert.Equal(Utc("2027-02-28T18:30:00"), Next(monthly, "2027-01-31T18:30:00", "2027-01-31T18:31:00"));
        // 2027 has no 29 February. The slot after the 2027-02-28 run is 29 February 2028.
        Assert.Equal(Utc("2028-02-29T00:00:00"), Next(yearly, "2027-02-28T00:00:00", "2027-03-01T00:00:00"));
        // Berlin moves to summer time on Sunday 2027-03-28. At 07:00 UTC that day, 08:00 local
        // time has passed. The next 08:00 is on the 29th at UTC+2, which is 06:00 UTC.
        Assert.Equal(new DateTime(2027, 3, 29, 6, 0, 0, DateTimeKind.Utc),
            new Schedule(ScheduleFrequency.Daily, null, null, null!, new TimeOnlyMinutes(8 * 60)).GetNextScheduledUtcTime(Utc("2027-03-28T07:00:00"), (DateTimeSeconds)Utc("2027-03-28T07:00:00"),
                TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin")));
    }

    /// <summary>
    /// Creates a user whose name is an e-mail address and saves three tagged intervals whose
    /// durations feed the expected values in this file.
    /// </summary>
    private async Task<HttpClient> UserWithTagsAsync(string name)
    {
        await server.CreateUserAsync(name + "@example.test", password: "Sheet-Pass-1357");
        var client = await server.SignInAsync(name + "@example.test", "Sheet-Pass-1357");
        await TagAsync(client, "2027-01-11", "09:00", "10:30", "Project A, Design", notes: "sketch");
        await TagAsync(client, "2027-01-11", "11:00", "11:20", "Project A, Coding", true, "bug 42");
        await TagAsync(client, "2027-01-12", "08:00", "08:50", "Project B");
        return client;
    }

    /// <summary>
    /// Builds start and end times with no offset from the date and the HH:mm strings.
    /// </summary>
    private static Task TagAsync(HttpClient client, string date, string start, string end, string tags, bool billable = false, string notes = "") =>
        ServerFixture.RequestAsync(client, "SaveTag", new
        {
            timeIntervals = new[] { new { start = $"{date}T{start}:00", end = $"{date}T{end}:00" } }, tagCombination = tags, isBillable = billable, notes, eachDay = false, onlyWeekdays = false, date
        });

    /// <summary>
    /// Rounding is enabled only when accuracy is above zero. All tags form one group, with a single
    /// Total column.
    /// </summary>
    private static Task<JsonNode> GenerateAsync(HttpClient client, string roundType, int accuracy, string filter, bool notRounded = false, bool onlyBillable = false) =>
        ServerFixture.RequestAsync(client, "GenerateTimesheet", new
        {
            from = "2027-01-11", to = "2027-01-12", groupBy = new[] { "AllTags" }, totalBy = "All", enableRounding = accuracy > 0, roundAccuracyInSeconds = accuracy, roundType,
            includeNotRounded = notRounded, filter, onlyBillable
        });

    /// <summary>
    /// LastWeek reports are totalled by day and other ranges as a whole. Daily schedules send no
    /// weekdays, while other frequencies send the single day 1.
    /// </summary>
    private static object Email(string? id, string name, string dateRange, int at, string frequency = "Weekly") => new
    {
        id, name, userIds = Array.Empty<string>(), showColumns = new[] { "AllTags" }, totalBy = dateRange == "LastWeek" ? "Day" : "All", includeNotes = false, enableRounding = false,
        roundAccuracyInSeconds = 0, roundType = "Nearest", filter = "", recipients = new[] { "oskar@example.test", "pernilla@example.test" }, dateRange, mailingFrequency = frequency,
        daysOfWeek = frequency == "Daily" ? Array.Empty<int>() : [1], at = new { totalMinutes = at }, attachmentType = "Csv"
    };

    /// <summary>
    /// Points the global mail settings at the receiver on the local address, with SSL and
    /// authentication off. CommitAsync stores the changes before the updater is disposed.
    /// </summary>
    private async Task UseReceiverAsync(SmtpReceiver receiver)
    {
        using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        updater.Update("email.hostName", "127.0.0.1");
        updater.Update("email.port", receiver.Port);
        updater.Update("email.fromAddress", "server@example.test");
        updater.Update("email.smtpProviderId", 0);
        updater.Update("email.sslEnabled", false);
        updater.Update("email.authEnabled", false);
        await updater.CommitAsync();
    }

    /// <summary>
    /// Up to 15 timeouts are swallowed, and the wait starts again each time. The sixteenth timeout
    /// no longer passes the filter and fails the test.
    /// </summary>
    private static async Task<string> WaitLongForMailAsync(SmtpReceiver receiver, string text)
    {
        for (var i = 0; ; i++)
        {
            try
            {
                return await receiver.WaitForMailAsync(text);
            }
            catch (TimeoutException) when (i < 15)
            {
            }
        }
    }

    /// <summary>
    /// The text of the mail's attachment of that name (base64 in the mail).
    /// </summary>
    private static string Attachment(string mail, string name)
    {
        // Captures the base64 block after the part header that names the file and the blank line
        // ending that header. Line breaks are removed, and trailing "=" are removed for re-padding
        // below.
        var base64 = Regex.Match(mail, $"name=\"{name}\"[^\\n]*\\n(?:[^\\n]+\\n)*\\n([A-Za-z0-9+/=\\r\\n]+)").Groups[1].Value.Replace("\r", "").Replace("\n", "").TrimEnd('=');
        // The length is padded back to a multiple of four; for example, a length of 10 becomes 12.
        // The decoded text loses its byte order mark and carriage returns.
        return Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight((base64.Length + 3) / 4 * 4, '='))).TrimStart('\uFEFF').Replace("\r", "");
    }

    /// <summary>
    /// Joins each row's cells with "|" and the rows with ";", for example "Project
    /// B|1:00;Total|3:00".
    /// </summary>
    private static string Rows(JsonNode answer) =>
        string.Join(";", answer["timesheet"]!["rows"]!.AsArray().Select(r => string.Join("|", r!["cells"]!.AsArray().Select(c => c!.GetValue<string>()))));
}
