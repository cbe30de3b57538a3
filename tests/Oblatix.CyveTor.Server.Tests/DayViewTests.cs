using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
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
        saara.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "saara-pc");
        using var timeline = new HttpRequestMessage(HttpMethod.Post, "api/timelines") { Content = JsonContent.Create(new { timelineKey = "saara-apps", name = "Apps", schema = new { name = "Application" } }) };
        timeline.Headers.Accept.ParseAdd("application/vnd.cyvetor.v3+json");
        (await saara.SendAsync(timeline)).EnsureSuccessStatusCode();

        Assert.True((await ServerFixture.RequestAsync(saara, "CheckForNewTimelines", new { existingTimelineKeys = Array.Empty<string>() }))["hasNewTimelines"]!.GetValue<bool>());
        Assert.False((await ServerFixture.RequestAsync(saara, "CheckForNewTimelines", new { existingTimelineKeys = new[] { "saara-apps" } }))["hasNewTimelines"]!.GetValue<bool>());
        var device = await ServerFixture.RequestAsync(saara, "GetTimelinesForEnvironment", new { environmentId = "saara-pc" });
        Assert.Equal("saara|saara-apps|Application|false", $"{device["users"]![0]!["username"]}|{device["users"]![0]!["timelines"]![0]!["timelineKey"]}|" +
                                                            $"{device["users"]![0]!["timelines"]![0]!["timelineType"]}|{device["serverTimelineExists"]}");
        Assert.Equal("null", await (await ServerFixture.PostRequestAsync(saara, "GetTimelinesForEnvironment", new { environmentId = "elsewhere" })).Content.ReadAsStringAsync());
        Assert.True((await ServerFixture.RequestAsync(saara, "GetUserClientSettings", new { }))["clientSettings"]!["allowDeleteTrackedDataAndScreenshots"]!.GetValue<bool>());

        await ServerFixture.RequestAsync(saara, "SaveDayViewSettings", new { timelineSelectionType = "All", timeSnapInMinutes = 15 });
        Assert.Equal("""{"timelineSelectionType":"All","timeSnapInMinutes":15}""", JsonNode.Parse(await saara.GetStringAsync("ui-api/generalSettings"))!["dayViewSettings"]!.ToJsonString());
        await ServerFixture.RequestAsync(saara, "UpdateConnections", new { });
    }

    [Fact]
    public async Task DeviceOrderIsSavedForOneselfAndByAnEditorForTheUsersTheyEdit()
    {
        var tuuli = await server.CreateUserAsync("tuuli", password: "Tuuli-Pass-2468");
        var urmas = await server.CreateUserAsync("urmas", password: "Urmas-Pass-2468");
        await server.Resolve<ServerRoleDatabase>().AddMembersAsync(new ResourceRoleKey(ResourceKey.Server, ServerRole.ContentEditor.ServerRoleId), CancellationToken.None, urmas.UserId);
        using var tuuliClient = await server.SignInAsync("tuuli", "Tuuli-Pass-2468");
        using var urmasClient = await server.SignInAsync("urmas", "Urmas-Pass-2468");

        Assert.False((await ServerFixture.RequestAsync(tuuliClient, "GetCanEditAsAnotherUser", new { }))["canEditAsAnotherUser"]!.GetValue<bool>());
        Assert.True((await ServerFixture.RequestAsync(urmasClient, "GetCanEditAsAnotherUser", new { }))["canEditAsAnotherUser"]!.GetValue<bool>());
        Assert.Contains((await ServerFixture.RequestAsync(urmasClient, "GetUsersForEditing", new { }))["users"]!.AsArray(), u => u!["username"]!.GetValue<string>() == "tuuli");

        await ServerFixture.RequestAsync(tuuliClient, "SaveDeviceOrder", new { saveDeviceOrderViewModel = new[] { new { environmentId = "tuuli-laptop", isVisible = false }, new { environmentId = "tuuli-pc", isVisible = true } } });
        await ServerFixture.RequestAsync(urmasClient, "SaveDeviceOrder", new { userId = tuuli.UserId, saveDeviceOrderViewModel = new[] { new { environmentId = "tuuli-pc", isVisible = true } } });
        Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(tuuliClient, "SaveDeviceOrder", new { userId = urmas.UserId, saveDeviceOrderViewModel = new[] { new { environmentId = "x", isVisible = true } } })).StatusCode);

        var settings = server.Resolve<GlobalAppSettings>();
        Assert.Equal([new EnvironmentDisplayItem("tuuli-laptop", EnvironmentVisibility.Hidden), new EnvironmentDisplayItem("tuuli-pc", null)],
            settings.GetSnapshot(SettingsScopes.User(tuuli.UserId)).GetEnvironmentDisplay()!.Environments!);
        var forTuuli = Assert.Single(settings.GetSnapshot(SettingsScopes.User(urmas.UserId)).GetEnvironmentDisplay()!.OtherUsers!);
        Assert.Equal((tuuli.UserId, "tuuli-pc"), (forTuuli.UserId, forTuuli.Environments.Single().EnvironmentId));
    }
}
