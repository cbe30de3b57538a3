/*
 * Integration tests that sign in to the shared test server as "admin" or as freshly created users,
 * then drive admin requests through ServerFixture and check the JSON answers, the HTTP status
 * codes and the server's own databases and settings reached through server.Resolve. RequestAsync
 * is used where a test reads the returned JSON, and PostRequestAsync where it only checks the
 * status code. Two tests start Python stub services on a free port and point global settings at
 * them. Because the fixture is shared through the xunit collection, those tests put the global
 * settings back in finally blocks so that later tests see the server unchanged.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class AdminRequestTests(ServerFixture server)
{
    [Fact]
    public async Task CreatedUserSetsThePasswordThroughTheLinkAndAResetLocksItAgain()
    {
        // The admin account and its password come from the fixture; every admin-only request below
        // goes through this client.
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        var roles = await ServerFixture.RequestAsync(admin, "GetServerRoles", new { });
        // Role "4" must already be flagged as the default role before any user is created here.
        Assert.True(roles["roles"]!.AsArray().Single(r => r!["roleId"]!.GetValue<string>() == "4")!["isDefault"]!.GetValue<bool>());

        var created = (await ServerFixture.RequestAsync(admin, "CreateUser", new { username = "abel", displayName = "Abel A", roleIds = new[] { 2, 4 } }))["createdUser"]!;
        // This name differs from "abel" only in letter case, yet it is refused, so the server
        // treats usernames as case-insensitive when checking for duplicates.
        Assert.Equal(HttpStatusCode.BadRequest, (await ServerFixture.PostRequestAsync(admin, "CreateUser", new { username = "Abel", displayName = "Abel", roleIds = new[] { 4 } })).StatusCode);
        // A request naming role id 99 is refused as well, even though its username is new.
        Assert.Equal(HttpStatusCode.BadRequest, (await ServerFixture.PostRequestAsync(admin, "CreateUser", new { username = "abel2", displayName = "Abel", roleIds = new[] { 99 } })).StatusCode);
        var userId = created["userId"]!.GetValue<int>();
        // Role 2 lists only the new user, which shows that the roleIds sent with CreateUser become
        // role memberships at once.
        Assert.Equal([userId], await server.Resolve<ServerRoleDatabase>().GetServerRoleMembersAsync(new ResourceRoleKey(ResourceKey.Server, 2), CancellationToken.None));

        // The activation link handed back by CreateUser is the only way this user gets a password,
        // so signing in on the next line proves the link worked.
        await SetPasswordAsync(created["activationLink"]!.GetValue<string>(), "Abel-Strong-Pass-9");
        using var abel = await server.SignInAsync("abel", "Abel-Strong-Pass-9");
        // An ordinary user may not reset a password, not even their own.
        Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(abel, "ResetUserPassword", new { userId })).StatusCode);

        var reset = (await ServerFixture.RequestAsync(admin, "ResetUserPassword", new { userId }))["updatedUser"]!;
        // After the reset the old password no longer signs in, because the account waits for a new
        // password set through the fresh link.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(server.CreateClient(), "abel", "Abel-Strong-Pass-9")).StatusCode);
        await SetPasswordAsync(reset["activationLink"]!.GetValue<string>(), "Abel-Other-Pass-7");
        // Signing in with the second password is the check; the discard variable only makes sure
        // the client is disposed.
        using var _ = await server.SignInAsync("abel", "Abel-Other-Pass-7");
    }

    [Fact]
    public async Task UsersAreRenamedArchivedRestoredAndDeletedWithTheirTimelines()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        var bea = await server.CreateUserAsync("bea@example.test", password: "Bea-Pass-2468");
        await ServerFixture.RequestAsync(admin, "RenameUser", new { userId = bea.UserId, newDisplayName = "Beatrice" });
        await ServerFixture.RequestAsync(admin, "ChangeUserEmail", new { userId = bea.UserId, newEmail = "beatrice@example.test" });
        // Looking the user up by the original username still works after the email change, so the
        // username stays fixed while the email field changes.
        var found = (await ServerFixture.RequestAsync(admin, "GetUserManagementUserByUsername", new { username = "bea@example.test" }))["user"]!;
        // The display name, the new email and the operations the admin may perform on this user
        // are joined with "|" so that all three are compared in one assertion.
        Assert.Equal("Beatrice|beatrice@example.test|SetPrimaryTeam,Archive", $"{found["displayName"]}|{found["email"]}|{string.Join(",", found["allowedOperations"]!.AsArray())}");
        // The address list still holds the original address after the email change.
        Assert.Contains("bea@example.test", (await ServerFixture.RequestAsync(admin, "GetUserEmail", new { }))["emails"]!.AsArray().Select(e => e!.GetValue<string>()));

        var adminId = (await server.Resolve<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single(u => u.UserKey == "admin").UserId;
        // Archiving the admin's own account is forbidden, even when keepUserAsAdministrator is
        // set.
        Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(admin, "ArchiveUser", new { userId = adminId, keepUserAsAdministrator = true })).StatusCode);
        await ServerFixture.RequestAsync(admin, "ArchiveUser", new { userId = bea.UserId, keepUserAsAdministrator = false });
        // Only "not OK" is checked, so any refusal code for an archived user passes.
        Assert.NotEqual(HttpStatusCode.OK, (await server.LoginAsync(server.CreateClient(), "bea@example.test", "Bea-Pass-2468")).StatusCode);
        // Restoring gives back the same password, as the sign-in on the next line relies on.
        await ServerFixture.RequestAsync(admin, "RestoreUserFromArchive", new { userId = bea.UserId });

        using var beaClient = await server.SignInAsync("bea@example.test", "Bea-Pass-2468");
        // These two headers describe the calling device; the timeline posted next carries them,
        // and GetDevicesForUser reports them back with the name and the id.
        beaClient.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "bea-pc");
        beaClient.DefaultRequestHeaders.Add("CyveTor-Env-DeviceName", "BEA-PC");
        await ServerFixture.V3PostAsync(beaClient, "api/timelines", new { timelineKey = "bea-apps", name = "Apps", schema = new { name = "Application" } });
        Assert.Equal("""{"devices":[{"name":"BEA-PC","id":"bea-pc"}]}""", (await ServerFixture.RequestAsync(beaClient, "GetDevicesForUser", new { })).ToJsonString());

        // A leave entry is added so the delete below can be shown to remove the user's leave
        // records too.
        await ServerFixture.RequestAsync(admin, "EditLeave", new { userId = bea.UserId, from = "2027-02-01", to = "2027-02-02", typeId = 1, dayFractionType = "Entire" });
        Assert.Contains(await server.Resolve<LeaveDatabase>().GetAllAsync(CancellationToken.None), l => l.UserId == bea.UserId);

        // Deleting the user must take the lookup entry, the "bea-apps" timeline and the leave rows
        // with it, which the three checks below confirm.
        await ServerFixture.RequestAsync(admin, "DeleteUser", new { userId = bea.UserId });
        Assert.Null((await ServerFixture.RequestAsync(admin, "GetUserManagementUserByUsername", new { username = "bea@example.test" }))["user"]);
        Assert.DoesNotContain(await server.Resolve<ITimelineService>().GetTimelinesAsync(CancellationToken.None), t => t.TimelineKey == "bea-apps");
        Assert.DoesNotContain(await server.Resolve<LeaveDatabase>().GetAllAsync(CancellationToken.None), l => l.UserId == bea.UserId);
    }

    [Fact]
    public async Task ADeletedUsersIdIsNotGivenAgainAfterARestart()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        var gone = await server.CreateUserAsync("gone", password: "Gone-Pass-2468");
        using var goneClient = await server.SignInAsync("gone", "Gone-Pass-2468");
        // These day view settings are stored for the user who is about to be deleted, so they
        // would show up if the deleted id were handed out again.
        await ServerFixture.RequestAsync(goneClient, "SaveDayViewSettings", new { timelineSelectionType = "All", timeSnapInMinutes = 15 });
        await ServerFixture.RequestAsync(admin, "DeleteUser", new { userId = gone.UserId });

        // The restart makes the server pick the next user id from stored data rather than from
        // memory.
        server.Restart();

        var next = await server.CreateUserAsync("next", password: "Next-Pass-2468");
        using var nextClient = await server.SignInAsync("next", "Next-Pass-2468");
        // The new id is larger than the deleted one, so ids are not reused after a restart.
        Assert.True(next.UserId > gone.UserId);
        // The new user sees "Untagged" and a snap of 1 instead of the deleted user's "All" and 15,
        // so no settings carry over through the id.
        Assert.Equal("""{"timelineSelectionType":"Untagged","timeSnapInMinutes":1}""", JsonNode.Parse(await nextClient.GetStringAsync("ui-api/generalSettings"))!["dayViewSettings"]!.ToJsonString());
    }

    [Fact]
    public async Task PrimaryTeamIsOneOfTheUsersTeams()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        var cleo = await server.CreateUserAsync("cleo", password: "Cleo-Pass-2468");
        var teams = server.Resolve<TeamDatabase>();
        // Team id 0 is passed for a new team, and SaveAsync returns the team with the id it was
        // saved under. Cleo is the only member here.
        var support = await teams.SaveAsync(new Team(0, "Support", [new TeamMember(cleo.UserId, null)], null), CancellationToken.None);
        // Sales has no members and a TeamSource, which GetTeams later reports as external.
        var sales = await teams.SaveAsync(new Team(0, "Sales", [], new TeamSource("ActiveDirectory")), CancellationToken.None);

        // Cleo is not in Sales, so this request leaves her primary team unset, as the next line
        // checks.
        await ServerFixture.RequestAsync(admin, "SetPrimaryTeam", new { userId = cleo.UserId, teamId = sales.TeamId });
        Assert.Null((await server.Resolve<IUserDatabase>().GetUserAsync(cleo.UserId))!.PrimaryTeamId);
        await ServerFixture.RequestAsync(admin, "SetPrimaryTeam", new { userId = cleo.UserId, teamId = support.TeamId });
        // Only Support is listed among Cleo's teams, and it is also her primary team.
        Assert.Equal($$"""{"teams":[{"teamId":{{support.TeamId}},"name":"Support"}],"primaryTeamId":{{support.TeamId}}}""",
            (await ServerFixture.RequestAsync(admin, "GetUserTeams", new { userId = cleo.UserId })).ToJsonString());

        var listed = (await ServerFixture.RequestAsync(admin, "GetTeams", new { }))["teamWithUsers"]!.AsArray();
        // Each team is read back as "member count|isExternal"; Support gives "1|False" and Sales
        // gives "0|True".
        Assert.Equal("1|False,0|True", string.Join(",", new[] { support, sales }.Select(t => listed.Single(l => l!["teamId"]!.GetValue<int>() == t.TeamId)!)
            .Select(l => $"{l!["count"]}|{l["isExternal"]!.GetValue<bool>()}")));
    }

    [Fact]
    public async Task ActiveDirectoryRequestsAnswerThatWindowsSignInIsNotInUse()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        // A null userId is sent explicitly; the server answers BadRequest with a fixed message
        // whatever the user, because Windows sign-in is off on this server.
        var refresh = await ServerFixture.PostRequestAsync(admin, "RefreshUserDetailsFromActiveDirectory", new { userId = (int?) null });
        Assert.Equal((HttpStatusCode.BadRequest, "Windows sign-in is not in use on this server."), (refresh.StatusCode, await refresh.Content.ReadAsStringAsync()));
        Assert.Equal(HttpStatusCode.BadRequest, (await ServerFixture.PostRequestAsync(admin, "CreateActiveDirectoryTeam", new { domainName = "CORP", groupSid = "S-1-5-21-1-2-3-513" })).StatusCode);
    }

    [Fact]
    public async Task WorkplaceRuleAddressesAreValidated()
    {
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        var results = new List<bool>();
        // The first three are valid (an IPv4 range, an IPv6 address with a prefix and a plain IPv4
        // address). The last three are not: an octet above 255, too few parts and a prefix longer
        // than 32 bits.
        foreach (var address in new[] { "192.168.1.0/24", "fe80::1/64", "10.0.0.7", "192.168.1.300", "10.1", "10.0.0.0/33" })
        {
            results.Add((await ServerFixture.RequestAsync(admin, "WorkplaceRuleIpValidation", new { ipAddress = address }))["isValid"]!.GetValue<bool>());
        }

        Assert.Equal([true, true, true, false, false, false], results);
    }

    [Fact]
    public async Task FavoriteLinksAreEachUsersOwnAndHeldOnce()
    {
        // No admin client is needed, because favorite links are changed by the user who owns them.
        var dora = await server.CreateUserAsync("dora", password: "Dora-Pass-2468");
        using var client = await server.SignInAsync("dora", "Dora-Pass-2468");
        await ServerFixture.RequestAsync(client, "AddOrRemoveFavoriteLink", new { url = "/reports/tags", add = true, type = "Report" });
        // The same link is added twice; the final check expects it once, so adding is idempotent.
        await ServerFixture.RequestAsync(client, "AddOrRemoveFavoriteLink", new { url = "/reports/tags", add = true, type = "Report" });
        await ServerFixture.RequestAsync(client, "AddOrRemoveFavoriteLink", new { url = "/dayView", add = true, type = "Page" });
        // Removing the report leaves only the page link, even though the report was added twice.
        await ServerFixture.RequestAsync(client, "AddOrRemoveFavoriteLink", new { url = "/reports/tags", add = false, type = "Report" });

        var settings = server.Resolve<GlobalAppSettings>();
        // The links are stored under the user's own settings scope, in the order they remain after
        // the add and remove calls.
        Assert.Equal([new FavoriteLink("/dayView", FavoriteLinkType.Page)], settings.GetSnapshot(SettingsScopes.User(dora.UserId)).Get<FavoriteLink[]>("favoriteLinks"));
        // Nothing reaches the global scope, so one user's favorites cannot leak to others.
        Assert.Null(settings.GetSnapshotForGlobalScope().Get<FavoriteLink[]?>("favoriteLinks"));
    }

    [Fact]
    public async Task WorkFreeDaysComeFromTheHolidayServiceAndAreSavedWithTheirCountry()
    {
        var port = ServerFixture.FreePort();
        // A Python stub plays the holiday service on a free local port, and the workFreeDays.url
        // setting points the server at it.
        using var holidayService = await ServerFixture.StartStubAsync("work-free-days/work_free_days_server.py", port);
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        try
        {
            await SetGlobalAsync(("workFreeDays.url", $"http://127.0.0.1:{port}"));
            // Extra work days are written straight into global settings, since no request here
            // sets them; GetAdditionalWorkDays later reads them back.
            using (var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
            {
                updater.Update("workFreeDays.additionalWorkDays", new[] { new { date = "2027-03-27", name = "Moved work day" } });
                await updater.CommitAsync();
            }

            var countries = await ServerFixture.RequestAsync(admin, "GetWorkFreeDaysCountries", new { });
            Assert.Contains(countries["allCountries"]!.AsArray(), c => c!["countryCode"]!.GetValue<string>() == "EE");
            var estonia = (await ServerFixture.RequestAsync(admin, "GetWorkFreeDaysFromApi", new { country = "EE", year = 2027 }))["workFreeDays"]!.AsArray();
            Assert.Contains(estonia, d => d!.ToJsonString() == """{"date":"2027-03-26","name":"Good Friday"}""");
            // An unknown country does not fail the request; the stub's 404 comes back as text in
            // responseError.
            Assert.Contains("404", (await ServerFixture.RequestAsync(admin, "GetWorkFreeDaysFromApi", new { country = "XX", year = 2027 }))["responseError"]!.GetValue<string>());
            // The two years come back as one combined list for the lower-case code "us", and the
            // count is whatever the stub serves.
            Assert.Equal(22, (await ServerFixture.RequestAsync(admin, "GetWorkFreeDaysForYears", new { country = "us", fromYear = 2026, toYear = 2027 }))["workFreeDays"]!.AsArray().Count);

            // The days are sent out of date order on purpose; GetWorkFreeDays returns them sorted,
            // New Year first.
            await ServerFixture.RequestAsync(admin, "SaveWorkFreeDays", new
            {
                days = new[] { new { date = "2027-12-24", name = "Christmas Eve" }, new { date = "2027-01-01", name = "New Year" } },
                selectedCountry = new { name = "Estonia", countryCode = "EE" },
                manualEntryYears = new[] { 2028 }
            });
            // Month 13 is refused, and the check that follows shows the stored days stay as they
            // were saved before.
            Assert.Equal(HttpStatusCode.BadRequest, (await ServerFixture.PostRequestAsync(admin, "SaveWorkFreeDays", new { days = new[] { new { date = "2027-13-01", name = "Bad" } } })).StatusCode);
            // The reply also adds a fixed "Other" customCountry that the save request never sent.
            Assert.Equal("""{"selectedCountry":{"name":"Estonia","countryCode":"EE"},"workFreeDays":[{"date":"2027-01-01","name":"New Year"},{"date":"2027-12-24","name":"Christmas Eve"}],"manualEntryYears":[2028],"customCountry":{"name":"Other","countryCode":"Other"}}""",
                (await ServerFixture.RequestAsync(admin, "GetWorkFreeDays", new { })).ToJsonString());
            Assert.Equal(2, (await ServerFixture.RequestAsync(admin, "GetSavedWorkFreeDays", new { }))["workFreeDays"]!.AsArray().Count);
            Assert.Equal("""{"additionalWorkDays":[{"date":"2027-03-27","name":"Moved work day"}]}""", (await ServerFixture.RequestAsync(admin, "GetAdditionalWorkDays", new { })).ToJsonString());

            await server.CreateUserAsync("emil", password: "Emil-Pass-2468");
            using var emil = await server.SignInAsync("emil", "Emil-Pass-2468");
            // Work-free-day settings are admin-only, so an ordinary user gets Forbidden.
            Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(emil, "GetWorkFreeDays", new { })).StatusCode);
        }
        finally
        {
            // The stub is stopped and the saved days are cleared even when an assertion fails,
            // because later tests share this server.
            holidayService.Kill();
            await ServerFixture.RequestAsync(admin, "SaveWorkFreeDays", new { days = Array.Empty<object>(), selectedCountry = new { name = "Other", countryCode = "Other" }, manualEntryYears = Array.Empty<int>() });
        }

        // Confirms the cleanup: the country is back to "Other" and no saved days remain.
        Assert.Equal("Other|0", $"{(await ServerFixture.RequestAsync(admin, "GetWorkFreeDays", new { }))["selectedCountry"]!["countryCode"]}|{(await ServerFixture.RequestAsync(admin, "GetSavedWorkFreeDays", new { }))["workFreeDays"]!.AsArray().Count}");
    }

    [Fact]
    public async Task AutomaticCategoriesComeFromTheWebCatServiceAndTurningThemOffWipesTheAssignments()
    {
        var port = ServerFixture.FreePort();
        // The WebCat stub is started with the API key it will accept, and the same key is stored
        // in webCat.apiKey.
        using var webCat = await ServerFixture.StartStubAsync("webcat/webcat_server.py", port, "--api-key", "fynn-key");
        using var admin = await server.SignInAsync("admin", ServerFixture.AdminPassword);
        await SetGlobalAsync(("webCat.url", $"http://127.0.0.1:{port}"), ("webCat.apiKey", "fynn-key"));
        await server.CreateUserAsync("fynn", password: "Fynn-Pass-2468");
        using var fynn = await server.SignInAsync("fynn", "Fynn-Pass-2468");
        fynn.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "fynn-pc");
        await ServerFixture.V3PostAsync(fynn, "api/timelines", new { timelineKey = "fynn-apps", name = "Apps", schema = new { name = "Application" } });
        // Four half-hour activities on one day: FynnCode.exe twice, then Outlook-Fynn and chrome.
        // The filter "fynn" matches the first two names without regard to case, so chrome never
        // appears in the summaries.
        await ServerFixture.V3PostAsync(fynn, "api/timelines/fynn-apps/changes", new
        {
            schema = new { name = "Application" },
            changes = new[] { ("f1", 8, "FynnCode.exe"), ("f2", 9, "FynnCode.exe"), ("f3", 10, "Outlook-Fynn"), ("f4", 11, "chrome") }
                .Select(a => new { entityId = a.Item1, values = new { start = $"2026-12-10T{a.Item2:00}:00:00Z", end = $"2026-12-10T{a.Item2:00}:30:00Z", name = a.Item3 } })
        });
        try
        {
            // Before automatic categories are on, FynnCode.exe adds up to 2 × 1800 = 3600 seconds
            // and has no category, which leaves the last field empty.
            Assert.Equal("FynnCode.exe|3600|", GroupSummary(await ServerFixture.RequestAsync(admin, "GetProductivityAssignments", new { filter = "fynncode" })));
            // Only an admin may turn automatic categories on.
            Assert.Equal(HttpStatusCode.Forbidden, (await ServerFixture.PostRequestAsync(fynn, "SaveEnableAutomaticCategories", new { enable = true })).StatusCode);

            await ServerFixture.RequestAsync(admin, "SaveEnableAutomaticCategories", new { enable = true });
            var groups = "";
            // Categorising happens in the background, so the test polls up to 200 times at 100 ms,
            // about 20 seconds, until the last group's category id reads 2.
            for (var i = 0; i < 200 && !groups.EndsWith("|2"); i++)
            {
                await Task.Delay(100);
                groups = GroupSummary(await ServerFixture.RequestAsync(admin, "GetProductivityAssignments", new { filter = "fynn" }));
            }

            var categories = (await ServerFixture.RequestAsync(admin, "GetAdministrationProductivity", new { }))["categoriesForSelection"]!.AsArray();
            var development = categories.Single(c => c!["name"]!.GetValue<string>() == "Development")!;
            // FynnCode.exe ends up in the Development category, whose id is read from the server
            // rather than fixed.
            Assert.Equal($"FynnCode.exe|3600|{development["id"]},Outlook-Fynn|1800|2", groups);
            Assert.False(development["isReadOnly"]!.GetValue<bool>());
            // The assignment for the FynnCode.exe group carries only a category, with no assignee
            // or productivity type.
            Assert.Equal($$"""[{"assignee":null,"productivityType":null,"categoryId":{{development["id"]}}}]""",
                (await ServerFixture.RequestAsync(admin, "GetProductivityAssignmentsForGroup", new { groupType = 1, groupKey = "FynnCode.exe" }))["assignments"]!.ToJsonString());

            // With a key the stub does not accept, the admin page reports the failure in
            // webCatServiceError instead of failing the request.
            await SetGlobalAsync(("webCat.apiKey", "wrong-key"));
            Assert.Contains("API key", (await ServerFixture.RequestAsync(admin, "GetAdministrationProductivity", new { }))["webCatServiceError"]!.GetValue<string>());
        }
        finally
        {
            // Turning the feature off runs even when an assertion fails; the checks after this
            // block show it wipes the automatic assignments.
            await ServerFixture.RequestAsync(admin, "SaveEnableAutomaticCategories", new { enable = false });
            webCat.Kill();
        }

        // The category is gone again from FynnCode.exe, leaving the same summary as before the
        // feature was on.
        Assert.Equal("FynnCode.exe|3600|", GroupSummary(await ServerFixture.RequestAsync(admin, "GetProductivityAssignments", new { filter = "fynncode" })));
        // Turning the feature off also removes the Development category it created.
        Assert.DoesNotContain((await ServerFixture.RequestAsync(admin, "GetAdministrationProductivity", new { }))["categoriesForSelection"]!.AsArray(), c => c!["name"]!.GetValue<string>() == "Development");
    }

    /// <summary>
    /// Builds "key|seconds|categoryId" per group, joined by commas; a group without a category ends
    /// in "|", e.g. "FynnCode.exe|3600|".
    /// </summary>
    private static string GroupSummary(JsonNode assignments) =>
        string.Join(",", assignments["groups"]!.AsArray().Select(g => $"{g!["key"]}|{g["totalSeconds"]!["seconds"]}|{g["categoryId"]}"));

    /// <summary>
    /// Applies all the given global settings through one updater and commits them together.
    /// </summary>
    private async Task SetGlobalAsync(params (string Key, string Value)[] settings)
    {
        using var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        foreach (var (key, value) in settings)
        {
            updater.Update(key, value);
        }

        await updater.CommitAsync();
    }

    private async Task SetPasswordAsync(string link, string password)
    {
        // Takes the part after the last slash as the secret, so ".../setPassword/abc" gives "abc".
        // A new client without a sign-in posts it, and EnsureSuccessStatusCode throws if the
        // server refuses.
        var secret = link[(link.LastIndexOf('/') + 1)..];
        (await server.CreateClient().PostAsJsonAsync($"ui-api/account/setPassword/{secret}", new { password })).EnsureSuccessStatusCode();
    }
}
