/*
 * Drives the day view endpoints as signed-in users: device timelines and day view settings, device
 * order for oneself and for edited users, turning auto tags into tags, deleting a time range's
 * data, handling screenshots, and saving tags. Each test creates its own user and device, uploads
 * timeline data through the v3 API and calls ui-api actions through ServerFixture.RequestAsync.
 * Results are checked in the JSON answers or straight in server services, settings and the data
 * folder. Tests that change global settings or the approved tag list restore them in a finally
 * block, because every test shares one server.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using SkiaSharp;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class DayViewTests(ServerFixture server)
{
    [Fact]
    public async Task DayViewListsTheDevicesTimelinesAndKeepsTheUsersDayViewSettings()
    {
        await server.CreateUserAsync("saara", password: "Saara-Pass-2468");
        using var saara = await server.SignInAsync("saara", "Saara-Pass-2468");
        // Timelines posted by this client belong to this environment id, which
        // GetTimelinesForEnvironment is asked about below.
        saara.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "saara-pc");
        await ServerFixture.V3PostAsync(saara, "api/timelines", new { timelineKey = "saara-apps", name = "Apps", schema = new { name = "Application" } });

        // A new timeline is reported while the client knows no keys, and is no longer reported
        // once its key is passed.
        Assert.True((await ServerFixture.RequestAsync(saara, "CheckForNewTimelines", new { existingTimelineKeys = Array.Empty<string>() }))["hasNewTimelines"]!.GetValue<bool>());
        Assert.False((await ServerFixture.RequestAsync(saara, "CheckForNewTimelines", new { existingTimelineKeys = new[] { "saara-apps" } }))["hasNewTimelines"]!.GetValue<bool>());
        var device = await ServerFixture.RequestAsync(saara, "GetTimelinesForEnvironment", new { environmentId = "saara-pc" });
        Assert.Equal("saara|saara-apps|Application|false", $"{device["users"]![0]!["username"]}|{device["users"]![0]!["timelines"]![0]!["timelineKey"]}|" +
                                                            $"{device["users"]![0]!["timelines"]![0]!["timelineType"]}|{device["serverTimelineExists"]}");
        // An unknown environment id answers the JSON literal null rather than an error status.
        Assert.Equal("null", await (await ServerFixture.PostRequestAsync(saara, "GetTimelinesForEnvironment", new { environmentId = "elsewhere" })).Content.ReadAsStringAsync());
        Assert.True((await ServerFixture.RequestAsync(saara, "GetUserClientSettings", new { }))["clientSettings"]!["allowDeleteTrackedDataAndScreenshots"]!.GetValue<bool>());

        // The saved settings come back under dayViewSettings with the same two fields.
        await ServerFixture.RequestAsync(saara, "SaveDayViewSettings", new { timelineSelectionType = "All", timeSnapInMinutes = 15 });
        Assert.Equal("""{"timelineSelectionType":"All","timeSnapInMinutes":15}""", JsonNode.Parse(await saara.GetStringAsync("ui-api/generalSettings"))!["dayViewSettings"]!.ToJsonString());
        // The answer of this call is not inspected.
        await ServerFixture.RequestAsync(saara, "UpdateConnections", new { });
    }

    [Fact]
    public async Task DeviceOrderIsSavedForOneselfAndByAnEditorForTheUsersTheyEdit()
    {
        var tuuli = await server.CreateUserAsync("tuuli", password: "Tuuli-Pass-2468");
        var urmas = await server.CreateUserAsync("urmas", password: "Urmas-Pass-2468");
        // Gives the second user the server-wide ContentEditor role directly in the role database,
        // which lets that user edit as another user.
        await server.Resolve<ServerRoleDatabase>().AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.ContentEditor.ServerRoleId), CancellationToken.None, urmas.UserId);
        using var tuuliClient = await server.SignInAsync("tuuli", "Tuuli-Pass-2468");
        using var urmasClient = await server.SignInAsync("urmas", "Urmas-Pass-2468");

        Assert.False((await ServerFixture.RequestAsync(tuuliClient, "GetCanEditAsAnotherUser", new { }))["canEditAsAnotherUser"]!.GetValue<bool>());
        Assert.True((await ServerFixture.RequestAsync(urmasClient, "GetCanEditAsAnotherUser", new { }))["canEditAsAnotherUser"]!.GetValue<bool>());
        Assert.Contains((await ServerFixture.RequestAsync(urmasClient, "GetUsersForEditing", new { }))["users"]!.AsArray(), u => u!["username"]!.GetValue<string>() == "tuuli");

        // Saves the user's own order: a hidden laptop before a visible pc.
        await ServerFixture.RequestAsync(tuuliClient, "SaveDeviceOrder", new { saveDeviceOrderViewModel = new[] { new { environmentId = "tuuli-laptop", isVisible = false }, new { environmentId = "tuuli-pc", isVisible = true } } });
        // The editor saves an order for the first user by passing that user's userId.
        await ServerFixture.RequestAsync(urmasClient, "SaveDeviceOrder", new { userId = tuuli.UserId, saveDeviceOrderViewModel = new[] { new { environmentId = "tuuli-pc", isVisible = true } } });
        // A user without the editor role who passes another user's id is refused.
        Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(tuuliClient, "SaveDeviceOrder", new { userId = urmas.UserId, saveDeviceOrderViewModel = new[] { new { environmentId = "x", isVisible = true } } })).StatusCode);

        var settings = server.Resolve<GlobalAppSettings>();
        // The user's own order keeps both entries in order; isVisible false becomes Hidden, while
        // a visible device is stored with null visibility.
        Assert.Equal([new EnvironmentDisplayItem("tuuli-laptop", EnvironmentVisibility.Hidden), new EnvironmentDisplayItem("tuuli-pc", null)],
            settings.GetSnapshot(SettingsScopes.User(tuuli.UserId)).GetEnvironmentDisplay()!.Environments!);
        // An editor's save lands in the editor's own settings under OtherUsers, keyed by the
        // edited user's id, not in that user's settings.
        var forTuuli = Assert.Single(settings.GetSnapshot(SettingsScopes.User(urmas.UserId)).GetEnvironmentDisplay()!.OtherUsers!);
        Assert.Equal((tuuli.UserId, "tuuli-pc"), (forTuuli.UserId, forTuuli.Environments.Single().EnvironmentId));
    }

    [Fact]
    public async Task AutoTagsOfADayOrARangeBecomeTagsButOnlyApprovedOnesAndOneRangeRunAtATime()
    {
        var vilja = await server.CreateUserAsync("vilja", password: "Vilja-Pass-2468");
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        // Calling SetTagListAsync with no tags sets the approved tag list to a state that lets the
        // auto tags below through; the finally block restores the same state.
        await ServerFixture.SetTagListAsync(admin);
        using var client = await server.SignInAsync("vilja", "Vilja-Pass-2468");
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "vilja-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = "vilja-autotags", name = "Auto tags", schema = new { name = "AutoTag" } });
        // Three 45-minute auto tags: two on the first day and one on the next.
        await ServerFixture.V3PostAsync(client, "api/timelines/vilja-autotags/changes", new
        {
            schema = new { name = "AutoTag" },
            changes = new[] { ("a1", "2027-01-11T08", "Project X, Design"), ("a2", "2027-01-11T11", "Meeting"), ("a3", "2027-01-12T09", "Support") }
                .Select(a => new { entityId = a.Item1, values = new { start = a.Item2 + ":00:00Z", end = a.Item2 + ":45:00Z", tagCombination = a.Item3, notes = "auto" } })
        });

        var day = new { timelineKey = "vilja-autotags", date = "2027-01-11", tagMode = "Overwrite" };
        // Overwrite turns the first day's two auto tags into tags.
        Assert.Equal("Success", (await ServerFixture.RequestAsync(client, "TransferAutoTagsToTags", day))["resultCode"]!.GetValue<string>());
        // Running again in Untagged mode leaves each count at 1, so the already tagged time is not
        // tagged a second time.
        await ServerFixture.RequestAsync(client, "TransferAutoTagsToTags", day with { tagMode = "Untagged" });
        Assert.Equal("Meeting:1|Project X,Design:1", await TagsAsync(client));

        var range = new { timelineKey = "vilja-autotags", from = "2027-01-11", to = "2027-01-12", tagMode = "Overwrite" };
        // While this lock, named ServerTag plus the user id, is held for up to five seconds, the
        // first range request is accepted and the second is refused because a run is already
        // going.
        using (await server.Resolve<TimelineLockService>().LockTimelineForUpdateAsync($"ServerTag-{vilja.UserId}", TimeSpan.FromSeconds(5)))
        {
            await ServerFixture.RequestAsync(client, "TransferAutoTagsToTagsForRange", range);
            Assert.Contains("already running", await (await ServerFixture.PostRequestAsync(client, "TransferAutoTagsToTagsForRange", range)).Content.ReadAsStringAsync());
        }

        // Once the lock is released the range run can finish; this loop polls for up to about five
        // seconds for the next day's Support tag.
        for (var i = 0; i < 50 && !(await TagsAsync(client)).Contains("Support"); i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal("Meeting:1|Project X,Design:1|Support:1", await TagsAsync(client));

        // With only Meeting approved, the day's Project X, Design auto tag makes the transfer
        // answer SomeTagsNotApproved.
        await ServerFixture.SetTagListAsync(admin, "Meeting");
        try
        {
            Assert.Equal("SomeTagsNotApproved", (await ServerFixture.RequestAsync(client, "TransferAutoTagsToTags", day))["resultCode"]!.GetValue<string>());
        }
        finally
        {
            await ServerFixture.SetTagListAsync(admin);
        }
    }

    [Fact]
    public async Task DeletingADaysDataCutsTheActivitiesAndScreenshotsOfTheTimesOnTheDevices()
    {
        var wendel = await server.CreateUserAsync("wendel", password: "Wendel-Pass-2468");
        using var client = await server.SignInAsync("wendel", "Wendel-Pass-2468");
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "wendel-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = "wendel-apps", name = "Apps", schema = new { name = "Application" } });
        await ServerFixture.V3PostAsync(client, "api/timelines/wendel-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { ("w1", "08:00", "10:00"), ("w2", "10:30", "11:00"), ("w3", "09:10", "09:20") }
                .Select(a => new { entityId = a.Item1, values = new { start = $"2027-01-11T{a.Item2}:00Z", end = $"2027-01-11T{a.Item3}:00Z", name = "Editor" } })
        });
        // Screenshots sit under the data folder in a folder named by user id and device. One
        // file's leading time falls inside the deleted range and the other's does not.
        var folder = Directory.CreateDirectory(Path.Combine(server.DataFolder, "screenshots", wendel.UserId.ToString(), "wendel-pc")).FullName;
        File.WriteAllText(Path.Combine(folder, "20270111T091500+0000_1920x1080_1000_1.jpg"), "");
        File.WriteAllText(Path.Combine(folder, "20270111T120000+0000_1920x1080_1000_0.jpg"), "");

        // One range, 09:00 to 10:45 UTC, in milliseconds since the Unix epoch.
        var range = new[] { new { fromMilliSeconds = Milliseconds("2027-01-11T09:00"), toMilliSeconds = Milliseconds("2027-01-11T10:45") } };
        // Passing a userId is refused for this user, who has no editor role.
        Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(client, "DeleteDataByDay", new { userId = 1, environmentIds = new[] { "pc" }, timeIntervals = range })).StatusCode);
        // Deleting cuts the range out of each activity. w1 (08:00-10:00) keeps 08:00-09:00, w2
        // (10:30-11:00) keeps 10:45-11:00, and w3 (09:10-09:20) lies wholly inside and is removed.
        var changed = await ServerFixture.RequestAsync(client, "DeleteDataByDay", new { environmentIds = new[] { "wendel-pc" }, timeIntervals = range });

        Assert.Equal("wendel-apps", changed["changedTimelines"]!.AsArray().Single()!["timelineKey"]!.GetValue<string>());
        var timeline = (await server.Resolve<ITimelineService>().GetTimelineAsync("wendel-apps"))!;
        // Read straight from the activity database, by the timeline's publish key, for the whole
        // day.
        var activities = await server.Resolve<IActivityReportDatabase>().GetActivitiesAsync(timeline.PublishKey, new DateTime(2027, 1, 11), new DateTime(2027, 1, 12), CancellationToken.None);
        Assert.Equal("w1 08:00-09:00|w2 10:45-11:00", string.Join("|", activities.Select(a => $"{a.EntityId} {a.StartTime:HH:mm}-{a.EndTime:HH:mm}")));
        // Only the 12:00 screenshot, which lies outside the range, is left.
        Assert.Equal(["20270111T120000+0000_1920x1080_1000_0.jpg"], Directory.GetFiles(folder).Select(Path.GetFileName));
    }

    [Fact]
    public async Task ScreenshotsOfADeviceAreListedDownloadedGivenThumbnailsAndDeletedByTheOwnerAlone()
    {
        var ansgar = await server.CreateUserAsync("ansgar", password: "Ansgar-Pass-1357");
        await server.CreateUserAsync("berit", password: "Berit-Pass-1357");
        using var client = await server.SignInAsync("ansgar", "Ansgar-Pass-1357");
        using var other = await server.SignInAsync("berit", "Berit-Pass-1357");
        client.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "ansgar-pc");
        await ServerFixture.V3PostAsync(client, "api/timelines", new { timelineKey = "ansgar-apps", name = "Apps", schema = new { name = "Application" } });
        // This folder becomes the screenshots.dir setting below.
        var folder = Directory.CreateDirectory(Path.Combine(server.DataFolder, "ansgar-shots", ansgar.UserId.ToString(), "ansgar-pc")).FullName;
        // The file names carry a time with a +0100 offset and the 640x400 size of the images
        // written below.
        string[] names = ["20270111T091500+0100_640x400_100_1.png", "20270111T100000+0100_640x400_100_0.png", "20270111T120000+0100_640x400_100_1.png"];
        foreach (var name in names)
        {
            // Each file is a real 640x400 PNG, so thumbnails can be made from it and measured.
            using var bitmap = new SKBitmap(640, 400);
            bitmap.Erase(SKColors.Teal);
            using var file = File.Create(Path.Combine(folder, name));
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        }

        // A two-hour window in UTC milliseconds with offset 60; with these values the first two
        // files fall inside and the third does not.
        var day = new { environmentId = "ansgar-pc", from = Milliseconds("2027-01-11T09:00"), to = Milliseconds("2027-01-11T11:00"), offset = 60 };
        // While screenshots are off, the request is a bad request.
        await ServerFixture.RequestAsync(client, "GetScreenshotsForDay", day, HttpStatusCode.BadRequest);
        await SetScreenshotsAsync(true, Path.Combine(server.DataFolder, "ansgar-shots"));
        try
        {
            var list = await ServerFixture.RequestAsync(client, "GetScreenshotsForDay", day);
            // No listed screenshot has a thumbnail url yet, hence the empty part after each colon.
            Assert.Equal($"{names[0]}:|{names[1]}:", string.Join("|", list["screenshots"]!.AsArray().Select(s => $"{s!["screenshotFileUrl"]}:{s["thumbnailUrl"]}")));
            // Another user may not list this user's screenshots.
            await ServerFixture.RequestAsync(other, "GetScreenshotsForDay", day, HttpStatusCode.Forbidden);
            // With the timestamp from the first answer and a zero window, only the third file
            // comes back.
            var later = await ServerFixture.RequestAsync(client, "GetScreenshotsForDay", new { day.environmentId, from = 0, to = 0, offset = 60, updatedAfterTimestamp = list["timestamp"]!.GetValue<string>() });
            Assert.Equal(names[2], later["screenshots"]!.AsArray().Single()!["screenshotFileUrl"]!.GetValue<string>());

            // A query string after the file name is accepted, and the thumbnail is named after the
            // shot, ending in _thumb.jpg.
            var thumbnails = await ServerFixture.RequestAsync(client, "GenerateTimelineThumbnails", new { day.environmentId, urls = names[0] + "?v=1" });
            var thumbnail = thumbnails["screenshots"]!.AsArray().Single()!["thumbnailUrl"]!.GetValue<string>();
            Assert.Equal("20270111T091500+0100_640x400_100_1_thumb.jpg", thumbnail);
            using (var image = SKBitmap.Decode(await (await ServerFixture.PostRequestAsync(client, "DownloadScreenshot", new { day.environmentId, url = thumbnail })).Content.ReadAsStreamAsync()))
            {
                // The thumbnail is half the 640x400 original in each direction.
                Assert.Equal((320, 200), (image.Width, image.Height));
            }

            // A name that does not follow the screenshot naming pattern is a bad request.
            await ServerFixture.RequestAsync(client, "GenerateTimelineThumbnails", new { day.environmentId, urls = "shot.png" }, HttpStatusCode.BadRequest);
            // Downloading a screenshot returns its bytes unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, names[1])), await (await ServerFixture.PostRequestAsync(client, "DownloadScreenshot", new { day.environmentId, url = names[1] })).Content.ReadAsByteArrayAsync());

            // The owner deletes one shot; the other user is refused, both for a single shot and
            // for a range.
            await ServerFixture.RequestAsync(client, "DeleteTimelineScreenshot", new { day.environmentId, image = names[0] });
            await ServerFixture.RequestAsync(other, "DeleteTimelineScreenshot", new { day.environmentId, image = names[1] }, HttpStatusCode.Forbidden);
            await ServerFixture.RequestAsync(other, "DeleteScreenshotsInRange", new { timelineKeys = new[] { "ansgar-apps" }, selections = new[] { new { start = day.from, end = day.to } } }, HttpStatusCode.Forbidden);
            // The owner's range delete removes the second shot (the first is already gone),
            // leaving only the third.
            await ServerFixture.RequestAsync(client, "DeleteScreenshotsInRange", new { timelineKeys = new[] { "ansgar-apps" }, selections = new[] { new { start = day.from, end = day.to } } });
            Assert.Equal([names[2]], Directory.GetFiles(folder).Select(Path.GetFileName));
        }
        finally
        {
            // Turns screenshots off and clears the dir, so other tests see them off.
            await SetScreenshotsAsync(false, null);
        }
    }

    [Fact]
    public async Task SaveTagTagsARangeOrEachWeekdayReplacesTheEditedTagAndRefusesUnapprovedTags()
    {
        await server.CreateUserAsync("cosima", password: "Cosima-Pass-1357");
        using var client = await server.SignInAsync("cosima", "Cosima-Pass-1357");
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        // Builds a SaveTag request for one interval; eachDay also sets onlyWeekdays, and
        // activityId names an existing activity to replace.
        object Tag(string start, string end, string tags, bool eachDay = false, int? activityId = null, string date = "2027-01-11") => new
        {
            timeIntervals = new[] { new { start, end } }, tagCombination = tags, isBillable = false, notes = "n", activityId, eachDay, onlyWeekdays = eachDay, date
        };
        // Lists the activities of the timeline in an answer as name start-end.
        static string Activities(JsonNode answer) => string.Join("|", answer["timeline"]!["activities"]!.AsArray().Select(a => $"{a!["name"]} {a["startTime"]}-{a["endTime"]}"));
        await ServerFixture.SetTagListAsync(admin);

        var saved = await ServerFixture.RequestAsync(client, "SaveTag", Tag("2027-01-11T09:00:00", "2027-01-11T10:30:00", "Project A, design"));
        Assert.Equal("Project A, design 2027-01-11T09:00:00-2027-01-11T10:30:00", Activities(saved));
        // Saving with the first activity's id replaces that activity, so the answer holds only the
        // new, shorter Project A activity.
        var edited = await ServerFixture.RequestAsync(client, "SaveTag", Tag("2027-01-11T09:30:00", "2027-01-11T10:00:00", "Project A",
            activityId: saved["timeline"]!["activities"]![0]!["activityId"]!.GetValue<int>()));
        Assert.Equal("Project A 2027-01-11T09:30:00-2027-01-11T10:00:00", Activities(edited));

        // With eachDay, only weekdays in the span are tagged, which gives three Admin entries;
        // Project A:1 also shows that the edit above replaced the activity rather than adding one.
        await ServerFixture.RequestAsync(client, "SaveTag", Tag("2027-01-15T17:00:00", "2027-01-19T18:00:00", "Admin", eachDay: true, date: "2027-01-18"));
        Assert.Equal("Admin:3|Project A:1", await TagsAsync(client));

        await ServerFixture.SetTagListAsync(admin, "Admin");
        try
        {
            // With only Admin approved, an unapproved tag answers a body with status 406.
            Assert.Equal(406, (await ServerFixture.RequestAsync(client, "SaveTag", Tag("2027-01-12T09:00:00", "2027-01-12T10:00:00", "Secret")))["status"]!.GetValue<int>());
        }
        finally
        {
            await ServerFixture.SetTagListAsync(admin);
        }
    }

    /// <summary>
    /// Appends seconds and Z so that a time such as 09:00 parses as UTC, then returns milliseconds
    /// since the Unix epoch, the unit the day view actions take.
    /// </summary>
    private static long Milliseconds(string clockTime) => (long)(DateTime.Parse(clockTime + ":00Z").ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;

    private async Task SetScreenshotsAsync(bool enabled, string? dir)
    {
        // Both settings are written together; a null dir is written when switching screenshots
        // off.
        using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        updater.Update("screenshots.enabled", enabled);
        updater.Update("screenshots.dir", dir);
        await updater.CommitAsync();
    }

    /// <summary>
    /// Joins each combination's tags with commas and adds its count after a colon, then sorts, so
    /// answers compare as one string whatever their order.
    /// </summary>
    private static async Task<string> TagsAsync(HttpClient client) => string.Join("|", (await ServerFixture.RequestAsync(client, "GetTags", new { includeExternalSources = false }))["tags"]!.AsArray()
        .Select(t => $"{string.Join(",", t!["tags"]!.AsArray())}:{t["count"]}").Order());
}
