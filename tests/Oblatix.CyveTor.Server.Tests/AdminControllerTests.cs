/*
 * Integration tests that drive the admin pages of a running server over HTTP. Each test logs in as
 * the built-in admin or as users it creates, posts forms and reads the JSON answers. It checks
 * both what was stored and that an ordinary user is refused with 403. All tests share one server
 * and its settings, so tests that change global settings put them back in finally blocks, and no
 * two tests create the same user name. ClientAsync, PlainUserAsync and PostFormAsync carry the
 * login and form plumbing.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// xUnit runs the classes of one collection one after another and passes them the collection's
/// fixture, so every test here works against the same server instance.
/// </summary>
[Collection(ServerCollection.Name)]
public class AdminControllerTests(ServerFixture server)
{
    /// <summary>
    /// Manual tags are one per line, with inner runs of whitespace collapsed to one space, and a
    /// tag holding a tab makes the server answer 400. With the file source the tags come from a
    /// text file, and the versioned tag combination list leaves out the bracketed line. A plain
    /// user may not read the tag list.
    /// </summary>
    [Fact]
    public async Task TagListIsEditedManuallyOrReadFromAFileByTagManagersOnly()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);

        // "Project A,  Design" has two spaces and comes back as "Project A, Design"; the comma
        // stays inside the one tag because lines, not commas, separate tags.
        Assert.Equal(HttpStatusCode.OK, (await EditTagsAsync(admin, "Manual", manualTags: "Project A,  Design\n[ruth]\nSupport")).StatusCode);
        var tags = JsonNode.Parse(await admin.GetStringAsync("ui-api/tags"))!;
        Assert.Equal(["Project A, Design", "[ruth]", "Support"], tags["manualTags"]!.AsArray().Select(t => t!.GetValue<string>()));
        // EditTagsAsync returns the response without checking it, which is what lets this 400 be
        // asserted.
        Assert.Equal(HttpStatusCode.BadRequest, (await EditTagsAsync(admin, "Manual", manualTags: "Bad\ttag")).StatusCode);

        // The file is placed in the server's data folder; its bracketed middle line is not
        // expected among the combinations read below.
        var file = Path.Combine(server.DataFolder, "tags.txt");
        await File.WriteAllTextAsync(file, "Alpha\n[ruth]\nBeta, Gamma\n");
        try
        {
            Assert.Equal(HttpStatusCode.OK, (await EditTagsAsync(admin, "File", fileLocation: file)).StatusCode);
            var editTags = JsonNode.Parse(await admin.GetStringAsync("ui-api/tags/editTags"))!;
            Assert.Equal(("File", file), (editTags["sourceType"]!.GetValue<string>(), editTags["fileLocation"]!.GetValue<string>()));
            // The vendor media type in Accept asks for version 2 of this API, whose answer holds
            // the tagCombinations array read below.
            using var request = new HttpRequestMessage(HttpMethod.Get, "api/tagCombinationList?getAll=true");
            request.Headers.Accept.ParseAdd("application/vnd.cyvetor.v2+json");
            var list = JsonNode.Parse(await (await admin.SendAsync(request)).Content.ReadAsStringAsync())!;
            Assert.Equal(["Alpha", "Beta, Gamma"], list["tagCombinations"]!.AsArray().Select(t => t!.GetValue<string>()));
        }
        finally
        {
            // Puts the source back to an empty manual list even when an assertion fails, so other
            // tests do not see this test's tags.
            await EditTagsAsync(admin, "Manual", manualTags: "");
        }

        // A user created with only a password has no right to read the tag list.
        using var ruth = await PlainUserAsync("ruth", "Ruth-Pass-1357");
        Assert.Equal(HttpStatusCode.Forbidden, (await ruth.GetAsync("ui-api/tags")).StatusCode);
    }

    /// <summary>
    /// Editing a role's members replaces the whole list, and an unknown name does not fail the
    /// post. A user left out of the role cannot list roles but still gets user_View without
    /// manageTags, while the admin gets the admin operations.
    /// </summary>
    [Fact]
    public async Task RoleMembersAreReplacedByTheEditAndOnlyPermissionManagersSeeRoles()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        await server.CreateUserAsync("sven", password: "Sven-Pass-2468");
        await server.CreateUserAsync("tilda", password: "Tilda-Pass-2468");

        // Both posts must succeed, because PostFormAsync throws otherwise, even though the first
        // names an unknown user and an upper-case one. The second list, only "tilda" with a
        // trailing newline, takes sven out of the role.
        await EditRoleAsync(admin, "Server:0;2", "sven\nTILDA\nnobody");
        await EditRoleAsync(admin, "Server:0;2", "tilda\n");
        var role = JsonNode.Parse(await admin.GetStringAsync("ui-api/roles/edit?roleId=Server:0;2"))!;
        Assert.Equal("Content reader", role["name"]!.GetValue<string>());
        Assert.Equal(["tilda"], role["users"]!.AsArray().Select(u => u!.GetValue<string>()));
        var roles = JsonNode.Parse(await admin.GetStringAsync("ui-api/roles"))!["roleWithUsers"]!.AsArray();
        // With no default role saved, role 4 is the default; this relies on the password-policy
        // test resetting the default role in its finally block.
        Assert.True(roles.Single(r => r!["roleId"]!.GetValue<string>() == "Server:0;4")!["isDefault"]!.GetValue<bool>());

        using var sven = await ClientAsync("sven", "Sven-Pass-2468");
        Assert.Equal(HttpStatusCode.Forbidden, (await sven.GetAsync("ui-api/roles")).StatusCode);
        var operations = JsonNode.Parse(await sven.GetStringAsync("ui-api/roles/getLoggedUserRoles"))!.AsArray().Select(o => o!.GetValue<string>()).ToArray();
        Assert.Contains("user_View", operations);
        Assert.DoesNotContain("manageTags", operations);

        var adminOperations = JsonNode.Parse(await admin.GetStringAsync("ui-api/roles/getLoggedUserRoles"))!.AsArray().Select(o => o!.GetValue<string>()).ToArray();
        // Assert.Subset checks that the listed operations are all among the admin's, not that they
        // are the only ones.
        Assert.Subset(adminOperations.ToHashSet(), new HashSet<string> { "isAdmin", "viewAnyTimeline", "manageUsers", "changeServerPermissions" });
        Assert.DoesNotContain("noUiPermissions", adminOperations);
    }

    /// <summary>
    /// A team is saved from lines of "user" or "user;device name". Names match regardless of case,
    /// the device must be one the user has, and unmatched lines come back verbatim as missingUsers.
    /// Saving again with the team id replaces the name and members, and a plain member may neither
    /// open nor post the edit form.
    /// </summary>
    [Fact]
    public async Task TeamIsSavedFromTheEditFormWithKnownMembersRenamedAndDeleted()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        var ulla = await server.CreateUserAsync("ulla", password: "Ulla-Pass-2468");
        await server.CreateUserAsync("uwe");
        using var ullaClient = await ClientAsync("ulla", "Ulla-Pass-2468");
        // These headers tie the timeline posted next to device id "ulla-pc" with the name "Ulla
        // PC", the device that the team line "ulla;Ulla PC" matches.
        ullaClient.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "ulla-pc");
        ullaClient.DefaultRequestHeaders.Add("CyveTor-Env-DeviceName", "Ulla PC");
        await ServerFixture.V3PostAsync(ullaClient, "api/timelines", new { timelineKey = "ulla-apps", name = "Apps", schema = new { name = "Application" } });

        // Of four lines, "ulla;Ulla PC" and "UWE" are inserted (2). "ghost" is no user and
        // "ulla;No PC" names a device ulla does not have, so both are reported missing in the
        // order given.
        var saved = await SaveTeamAsync(admin, null, "Design", "ulla;Ulla PC\nUWE\nghost\nulla;No PC");
        Assert.Equal("""["ghost","ulla;No PC"]""", saved["missingUsers"]!.ToJsonString());
        Assert.Equal(2, saved["noOfInsertedUsers"]!.GetValue<int>());
        var teamId = saved["groupId"]!.GetValue<int>();
        var form = JsonNode.Parse(await admin.GetStringAsync($"ui-api/teams/edit?teamId={teamId}"))!;
        // The form writes members back in stored form, so the upper-case line is shown as "uwe".
        Assert.Equal(("Design", """["ulla;Ulla PC","uwe"]"""), (form["name"]!.GetValue<string>(), form["users"]!.ToJsonString()));
        // Without a teamId the edit form is the empty form for a new team.
        Assert.Equal("", JsonNode.Parse(await admin.GetStringAsync("ui-api/teams/edit"))!["name"]!.GetValue<string>());

        Assert.Equal(teamId, (await SaveTeamAsync(admin, teamId, "Design 2", "ulla"))["groupId"]!.GetValue<int>());
        var team = (await server.Resolve<TeamDatabase>().GetAsync(teamId, CancellationToken.None))!;
        // A member saved from a bare user name has no device, hence the null second value.
        Assert.Equal(("Design 2", new TeamMember(ulla.UserId, null)), (team.Name, team.Members.Single()));

        // The delete's response is not checked; the check is that TeamDatabase no longer has the
        // team.
        await admin.PostAsync("ui-api/teams/delete", new FormUrlEncodedContent(new Dictionary<string, string> { ["teamId"] = teamId.ToString() }));
        Assert.Null(await server.Resolve<TeamDatabase>().GetAsync(teamId, CancellationToken.None));

        Assert.Equal(HttpStatusCode.Forbidden, (await ullaClient.GetAsync("ui-api/teams/edit")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await ullaClient.PostAsync("ui-api/teams/edit", new FormUrlEncodedContent(new Dictionary<string, string> { ["name"] = "Mine" }))).StatusCode);
    }

    /// <summary>
    /// Leaves teamId out for a new team; with an id, the post edits that team. Throws on any
    /// non-success status and returns the parsed answer, which holds groupId, missingUsers and
    /// noOfInsertedUsers.
    /// </summary>
    private static async Task<JsonNode> SaveTeamAsync(HttpClient client, int? teamId, string name, string users)
    {
        var fields = new Dictionary<string, string> { ["name"] = name, ["users"] = users };
        if (teamId != null)
        {
            fields["teamId"] = teamId.ToString()!;
        }

        var response = await client.PostAsync("ui-api/teams/edit", new FormUrlEncodedContent(fields));
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>
    /// selectedUsers holds one user name per line and becomes the role's whole member list.
    /// </summary>
    private static Task EditRoleAsync(HttpClient client, string roleId, string selectedUsers) =>
        PostFormAsync(client, "ui-api/roles/edit", ("roleId", roleId), ("selectedUsers", selectedUsers));

    /// <summary>
    /// Posting only screenshotsEnabled=false turns screenshots off but keeps the folder and the 30
    /// days from the first post. A plain user may not read these settings.
    /// </summary>
    [Fact]
    public async Task ScreenshotsSettingsAreSavedAndDisablingKeepsTheRest()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);

        await PostFormAsync(admin, "ui-api/screenshotsSettings", ("screenshotsEnabled", "true"), ("path", "/srv/shots"), ("isPathDefault", "false"), ("daysLimitValue", "30"));
        await PostFormAsync(admin, "ui-api/screenshotsSettings", ("screenshotsEnabled", "false"));
        Assert.Equal("""{"enabled":false,"dir":"/srv/shots","keepDays":30}""", await admin.GetStringAsync("ui-api/screenshotsSettings"));

        using var vince = await PlainUserAsync("vince", "Vince-Pass-2468");
        Assert.Equal(HttpStatusCode.Forbidden, (await vince.GetAsync("ui-api/screenshotsSettings")).StatusCode);
    }

    /// <summary>
    /// General settings are posted twice with the same base fields. The second post leaves out
    /// serverUrl and sends an unknown export date format and an empty time zone. Any user may read
    /// the settings, but only the admin may post them.
    /// </summary>
    [Fact]
    public async Task GeneralSettingsAreSavedForEveryoneAndAnUnknownExportFormatIsLeftOut()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        (string, string)[] general = [("language", "en"), ("firstDayOfWeek", "0"), ("hourFormat24", "false"), ("dateFormat", "dd.MM.yyyy"),
            ("decimalSeparator", ","), ("useDecimalHourFormat", "true"), ("csvDelimiter", ";")];
        await PostFormAsync(admin, "ui-api/generalSettings", [..general, ("serverUrl", "https://time.example.test:8443/"), ("exportDateFormat", "iso"), ("timeZone", "Europe/Tallinn")]);
        await PostFormAsync(admin, "ui-api/generalSettings", [..general, ("exportDateFormat", "nonsense"), ("timeZone", "")]);

        using var wilma = await PlainUserAsync("wilma", "Wilma-Pass-2468");
        var settings = JsonNode.Parse(await wilma.GetStringAsync("ui-api/generalSettings"))!;
        // Field by field: 0 reads back as Sunday, the export format still reads Iso after the
        // unknown value, and the time zone is the empty last field, since string.Join writes a
        // null as an empty string.
        Assert.Equal("Sunday|false|dd.MM.yyyy|,|true|;|Iso|", string.Join("|", new[] { "firstDayOfWeek", "hourFormat24", "dateFormat", "decimalSeparator",
            "useDecimalHourFormat", "csvDelimiter", "exportDateFormat", "timeZone" }.Select(k => settings[k]?.ToString())));
        // The server URL from the first post survives the second post, which did not send it.
        Assert.Equal("""{"serverUrl":"https://time.example.test:8443/","isServerUrlEditable":true}""", await admin.GetStringAsync("ui-api/generalSettings/getSettingsUIData"));
        var timeZones = JsonNode.Parse(await admin.GetStringAsync("ui-api/generalSettings/getTimeZones"))!.AsArray();
        // The time zone list starts with an empty id that stands for the system default.
        Assert.Equal(("", "System default"), (timeZones[0]!["ianaId"]!.GetValue<string>(), timeZones[0]!["displayName"]!.GetValue<string>()));
        Assert.Contains(timeZones, t => t!["ianaId"]!.GetValue<string>() == "Europe/Tallinn");
        // The same fields posted by a plain user are refused.
        Assert.Equal(HttpStatusCode.Forbidden, (await wilma.PostAsync("ui-api/generalSettings", new FormUrlEncodedContent(general.ToDictionary(f => f.Item1, f => f.Item2)))).StatusCode);
    }

    /// <summary>
    /// Required presence is given as clock times and returned as seconds counted from the shifted
    /// day start. Invalid active tags are dropped, and a comma decimal makes the post fail with
    /// 500. Custom per-user settings are stored and then cleared with an empty list.
    /// </summary>
    [Fact]
    public async Task WorkTimeKeepsTheUsersOwnAndCountsRequiredPresenceFromTheShiftedDayStart()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        var xena = await server.CreateUserAsync("xena", password: "Xena-Pass-2468");
        try
        {
            // With the day starting at hour 4, 02:00 lies 22 hours later (24 − 4 + 2) and 04:00
            // lies 24 hours later; the end at the day start counts as a full 24 hours, not 0. The
            // tag with a tab is dropped from activeTags, whereas the tag editor rejects the whole
            // post.
            await PostFormAsync(admin, "ui-api/generalSettings/postWorktime", ("expectedUserWorkHoursEnabled", "true"), ("expectedUserWorkHours", "7.5"), ("shiftDayStart", "4"),
                ("requiredPresenceEnabled", "true"), ("requiredPresenceFrom", "02:00"), ("requiredPresenceTo", "04:00"),
                ("activeTimeSource", "2"), ("activeTagsType", "1"), ("activeTags", "Project A,  Design\nBad\ttag\n"),
                ("customWorktimeSettingsJson", $$"""[{"ownerId":{{xena.UserId}},"requiredPresenceType":1,"requiredPresenceFrom":"07:00:00","requiredPresenceTo":"15:00:00","expectedUserWorkHoursType":2}]"""));
            // "7,5" does not parse as a number here and the server answers 500; the 7.5 read below
            // shows the stored value was kept.
            Assert.Equal(HttpStatusCode.InternalServerError, (await admin.PostAsync("ui-api/generalSettings/postWorktime", new FormUrlEncodedContent(new Dictionary<string, string>
                { ["expectedUserWorkHoursEnabled"] = "true", ["expectedUserWorkHours"] = "7,5" }))).StatusCode);

            var workTime = JsonNode.Parse(await admin.GetStringAsync("ui-api/generalSettings/getWorkTime"))!;
            var settings = workTime["settings"]!;
            Assert.Equal((7.5, 22 * 3600, 24 * 3600), (settings["expectedUserWorkHours"]!.GetValue<double>(), settings["requiredPresenceFromInSeconds"]!.GetValue<int>(), settings["requiredPresenceToInSeconds"]!.GetValue<int>()));
            Assert.Equal("""{"activeTimeSource":2,"activeTagsType":1,"activeTags":"Project A, Design"}""", workTime["activeTimeSettings"]!.ToJsonString());
            // Types are posted as numbers and returned as names: 1 comes back as Custom, 2 as
            // Disabled, and the unset expected hours as null.
            Assert.Equal($$"""[{"ownerId":{{xena.UserId}},"requiredPresenceType":"Custom","requiredPresenceFrom":"07:00:00","requiredPresenceTo":"15:00:00","expectedUserWorkHours":null,"expectedUserWorkHoursType":"Disabled"}]""",
                workTime["customWorkTimeSettings"]!.ToJsonString());

            await PostFormAsync(admin, "ui-api/generalSettings/saveCustomWorkTimeSettings", ("customWorkTimeSettingsJson", "[]"));
            Assert.Empty(JsonNode.Parse(await admin.GetStringAsync("ui-api/generalSettings/getWorkTime"))!["customWorkTimeSettings"]!.AsArray());
        }
        finally
        {
            // Resets the day start, the active-time source and the tag type, so other tests see an
            // unshifted day.
            await PostFormAsync(admin, "ui-api/generalSettings/postWorktime", ("shiftDayStart", "0"), ("activeTimeSource", "3"), ("activeTagsType", "0"));
        }

        // Only admins may read the work-time settings.
        using var xenaClient = await ClientAsync("xena", "Xena-Pass-2468");
        Assert.Equal(HttpStatusCode.Forbidden, (await xenaClient.GetAsync("ui-api/generalSettings/getWorkTime")).StatusCode);
    }

    /// <summary>
    /// A password policy is stored only within accepted limits, and the stored policy governs
    /// password validation. A default role id that names no role is ignored in the same way. Both
    /// settings are put back in the finally block.
    /// </summary>
    [Fact]
    public async Task PasswordPolicyAndDefaultRoleAreSavedWithinTheirLimitsAndThePolicyHolds()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        try
        {
            await PostFormAsync(admin, "ui-api/generalSettings/savePasswordPolicy", ("minPasswordLength", "10"), ("minPasswordCharacterGroups", "3"));
            // 5 and 1 are not stored even though the post succeeds; the values stay at 10 and 3.
            await PostFormAsync(admin, "ui-api/generalSettings/savePasswordPolicy", ("minPasswordLength", "5"), ("minPasswordCharacterGroups", "1"));
            Assert.Equal("""{"minPasswordLength":10,"minPasswordCharacterGroups":3}""", await admin.GetStringAsync("ui-api/generalSettings/getPasswordPolicy"));
            // Lower-case letters and spaces make at most two character groups, fewer than the
            // three required. The length is over 10, so the groups are what fail it.
            var validation = await admin.PostAsJsonAsync("ui-api/account/validatePassword", new { username = "admin", password = "only lower case letters here" });
            Assert.Contains("\"success\":false", await validation.Content.ReadAsStringAsync());

            await PostFormAsync(admin, "ui-api/generalSettings/saveDefaultRole", ("roleId", "3"));
            // 99 names no role, so role 3 stays the default.
            await PostFormAsync(admin, "ui-api/generalSettings/saveDefaultRole", ("roleId", "99"));
            var roles = JsonNode.Parse(await admin.GetStringAsync("ui-api/roles"))!["roleWithUsers"]!.AsArray();
            Assert.True(roles.Single(r => r!["roleId"]!.GetValue<string>() == "Server:0;3")!["isDefault"]!.GetValue<bool>());
        }
        finally
        {
            // Back to length 8 with no group rule and no default role, which the role test's check
            // that role 4 is the default depends on.
            await PostFormAsync(admin, "ui-api/generalSettings/savePasswordPolicy", ("minPasswordLength", "8"), ("minPasswordCharacterGroups", "0"));
            await server.SetDefaultRoleAsync(null);
        }
    }

    /// <summary>
    /// UI preferences are stored per user and change the settings' ETag. An unchanged GET answers
    /// 304; after the saves, the old ETag no longer does. Another user's settings stay without
    /// darkTheme.
    /// </summary>
    [Fact]
    public async Task UiPreferencesAreEachUsersOwnAndTheSettingsAnswer304WhileUnchanged()
    {
        using var yvonne = await PlainUserAsync("yvonne", "Yvonne-Pass-2468");
        using var zelda = await PlainUserAsync("zelda", "Zelda-Pass-2468");
        var etag = (await yvonne.GetAsync("ui-api/generalSettings")).Headers.ETag!;
        // The first read must carry an ETag, and sending it straight back gets 304.
        Assert.Equal(HttpStatusCode.NotModified, (await GetIfNoneMatchAsync(yvonne, etag)).StatusCode);

        await PostFormAsync(yvonne, "ui-api/generalSettings/saveTheme", ("darkTheme", "true"));
        await PostFormAsync(yvonne, "ui-api/generalSettings/saveLeftMenuCollapsed", ("isLeftMenuCollapsed", "true"));
        await PostFormAsync(yvonne, "ui-api/generalSettings/setNoDataModalClosed");

        // The same old ETag after three saves: the server sends the settings again, now with all
        // three flags true.
        var changed = await GetIfNoneMatchAsync(yvonne, etag);
        var settings = JsonNode.Parse(await changed.Content.ReadAsStringAsync())!;
        Assert.Equal((true, true, true), (settings["darkTheme"]!.GetValue<bool>(), settings["isLeftMenuCollapsed"]!.GetValue<bool>(), settings["noDataModalClosed"]!.GetValue<bool>()));
        // For a user who never saved a theme, darkTheme is absent rather than false.
        Assert.Null(JsonNode.Parse(await zelda.GetStringAsync("ui-api/generalSettings"))!["darkTheme"]);
    }

    /// <summary>
    /// Sends a GET of the general settings with If-None-Match set to the given ETag and returns the
    /// response unchecked, so callers can see 304.
    /// </summary>
    private static Task<HttpResponseMessage> GetIfNoneMatchAsync(HttpClient client, EntityTagHeaderValue etag)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "ui-api/generalSettings");
        request.Headers.IfNoneMatch.Add(etag);
        return client.SendAsync(request);
    }

    /// <summary>
    /// Each call makes a new client from the fixture and logs it in as the given user; callers
    /// dispose it.
    /// </summary>
    private async Task<HttpClient> ClientAsync(string username, string password)
    {
        var client = server.CreateClient();
        await server.LoginAsync(client, username, password);
        return client;
    }

    /// <summary>
    /// Creates the user with a password and nothing else, then logs in; such a user is the one the
    /// 403 checks use.
    /// </summary>
    private async Task<HttpClient> PlainUserAsync(string username, string password)
    {
        await server.CreateUserAsync(username, password: password);
        return await ClientAsync(username, password);
    }

    /// <summary>
    /// Sends the fields as a URL-encoded form and throws on any non-success status, so a failing
    /// post fails the test. Each field name may appear only once, since ToDictionary throws on a
    /// duplicate.
    /// </summary>
    private static async Task PostFormAsync(HttpClient client, string path, params (string Name, string Value)[] fields)
    {
        var response = await client.PostAsync(path, new FormUrlEncodedContent(fields.ToDictionary(f => f.Name, f => f.Value)));
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// The analytics user and team lists depend on the caller. A user holding the content reader
    /// role on a team sees its members and the team. A plain member sees only their own user and no
    /// team, and the admin sees every user.
    /// </summary>
    [Fact]
    public async Task UserTeamListIsEveryoneTheTeamsMembersOrOnlyOneself()
    {
        var wanda = await server.CreateUserAsync("wanda", password: "Wanda-Pass-2468");
        var xaver = await server.CreateUserAsync("xaver", password: "Xaver-Pass-2468");
        // Each user posts an Apps timeline from a device of their own before the lists are read.
        foreach (var (user, password) in new[] { ("wanda", "Wanda-Pass-2468"), ("xaver", "Xaver-Pass-2468") })
        {
            using var device = await ClientAsync(user, password);
            device.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", user + "-pc");
            await ServerFixture.V3PostAsync(device, "api/timelines", new { timelineKey = user + "-apps", name = "Apps", schema = new { name = "Application" } });
        }

        // Id 0 is passed for the new team, and the saved team's TeamId is used afterwards. wanda
        // is a member; xaver is not, but gets the content reader role on the team as a resource.
        var team = await server.Resolve<TeamDatabase>().SaveAsync(new Team(0, "Wanda's team", [new TeamMember(wanda.UserId, null)], null), CancellationToken.None);
        await server.Resolve<ServerRoleDatabase>().SetMembersAsync(
            new ResourceRoleKey(ResourceKey.Team(team.TeamId), ServerRole.ContentReader.ServerRoleId), CancellationToken.None, xaver.UserId);

        // UserTeamAsync writes each answer as "users | teams", so wanda's answer has an empty team
        // part.
        Assert.Equal("wanda, xaver | Wanda's team", await UserTeamAsync("xaver", "Xaver-Pass-2468"));
        Assert.Equal("wanda | ", await UserTeamAsync("wanda", "Wanda-Pass-2468"));
        Assert.Contains("xaver", await UserTeamAsync("admin", ServerFixture.AdminPassword));
    }

    /// <summary>
    /// Joins the user names, then " | ", then the team names, each list comma-separated; with no
    /// team the string ends in " | ".
    /// </summary>
    private async Task<string> UserTeamAsync(string username, string password)
    {
        using var client = await ClientAsync(username, password);
        var userTeam = JsonNode.Parse(await client.GetStringAsync("ui-api/analytics/userTeam"))!;
        return string.Join(", ", userTeam["users"]!.AsArray().Select(u => u!["name"]!.GetValue<string>())) + " | "
               + string.Join(", ", userTeam["teams"]!.AsArray().Select(t => t!["name"]!.GetValue<string>()));
    }

    /// <summary>
    /// Tag combinations are cleaned on save: spaces are collapsed and the line with a tab is
    /// dropped. After reset and a later edit the hash differs, billable filter 0 reads as All, and
    /// delete removes the report. A plain user may not list shared reports.
    /// </summary>
    [Fact]
    public async Task SharedReportsAreCreatedWithValidTagsResetEditedAndDeleted()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);

        await PostFormAsync(admin, "ui-api/sharedReportSettings/edit", ("name", "Client X"), ("tagCombinations", "Project A,  Design\nBad\ttag"), ("billableFilterType", "1"));
        var created = JsonNode.Parse(await admin.GetStringAsync("ui-api/sharedReportSettings/getAll"))!.AsArray().Single(r => r!["name"]!.GetValue<string>() == "Client X")!;
        var id = created["id"]!.GetValue<int>();
        Assert.Equal(["Project A, Design"], created["tagCombinations"]!.AsArray().Select(t => t!.GetValue<string>()));

        await PostFormAsync(admin, "ui-api/sharedReportSettings/reset", ("id", id.ToString()));
        await PostFormAsync(admin, "ui-api/sharedReportSettings/edit", ("id", id.ToString()), ("name", "Client Y"), ("tagCombinations", "Support"), ("billableFilterType", "0"));
        var edited = JsonNode.Parse(await admin.GetStringAsync($"ui-api/sharedReportSettings/get?id={id}"))!;
        // The hash is read after both the reset and the edit, and must differ from the hash at
        // creation.
        Assert.NotEqual(created["hash"]!.GetValue<string>(), edited["hash"]!.GetValue<string>());
        Assert.Equal(("Client Y", "All"), (edited["name"]!.GetValue<string>(), edited["billableFilterType"]!.GetValue<string>()));

        await PostFormAsync(admin, "ui-api/sharedReportSettings/delete", ("id", id.ToString()));
        Assert.DoesNotContain(JsonNode.Parse(await admin.GetStringAsync("ui-api/sharedReportSettings/getAll"))!.AsArray(), r => r!["id"]!.GetValue<int>() == id);

        using var yara = await PlainUserAsync("yara", "Yara-Pass-2468");
        Assert.Equal(HttpStatusCode.Forbidden, (await yara.GetAsync("ui-api/sharedReportSettings/getAll")).StatusCode);
    }

    /// <summary>
    /// The setup check answers with a quoted JSON string. A user with a password is Valid whatever
    /// the case of the name, while the one created with only a lock secret is Invalid. Posting to
    /// setup downloads the deployment file, and a plain user is refused all three calls.
    /// </summary>
    [Fact]
    public async Task SetupChecksTheTrackersAccountAndDownloadsTheDeploymentFile()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        await server.CreateUserAsync("zeno", password: "Zeno-Pass-2468");
        await server.CreateUserAsync("zora", lockSecret: "unlock-me");

        Assert.Equal("\"Valid\"", await admin.GetStringAsync("ui-api/setup/checkUser?clientUsername=Zeno"));
        Assert.Equal("\"Invalid\"", await admin.GetStringAsync("ui-api/setup/checkUser?clientUsername=zora"));

        var download = await admin.PostAsync("ui-api/setup", null);
        // The download is named through Content-Disposition. The file sets "_override" to "forbid"
        // and points server.url at the scheme, host and port of the server's base address.
        Assert.Equal("CyveTorTrackerSettings.json", download.Content.Headers.ContentDisposition!.FileName);
        var deploymentFile = JsonNode.Parse(await download.Content.ReadAsStringAsync())!;
        Assert.Equal(("forbid", server.Client.BaseAddress!.GetLeftPart(UriPartial.Authority)),
            (deploymentFile["_override"]!.GetValue<string>(), deploymentFile["server"]!["url"]!.GetValue<string>()));

        using var zeno = await ClientAsync("zeno", "Zeno-Pass-2468");
        Assert.Equal(HttpStatusCode.Forbidden, (await zeno.GetAsync("ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await zeno.GetAsync("ui-api/setup/checkUser?clientUsername=zeno")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await zeno.PostAsync("ui-api/setup", null)).StatusCode);
    }

    /// <summary>
    /// Renaming a device shows in the list. The admin merges the old CyveTor/Tags timeline into the
    /// user's ServerTag-{userId} timeline, which removes the old one. Deleting screenshots with a
    /// databaseId that climbs out of the screenshots folder leaves the outside folder alone.
    /// Deleting the device removes its timelines and its screenshot folder.
    /// </summary>
    [Fact]
    public async Task MyTimelinesListsDevicesAndRenamesMergesAndDeletesThem()
    {
        using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
        var owner = await server.CreateUserAsync("yuri", password: "Yuri-Pass-2468");
        using var yuri = await ClientAsync("yuri", "Yuri-Pass-2468");
        yuri.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "yuri-pc");
        await ServerFixture.V3PostAsync(yuri, "api/timelines", new { name = "Tags", schema = new { name = "Tag" } });
        await ServerFixture.V3PostAsync(yuri, "api/timelines", new { timelineKey = "yuri-old-tags", name = "Old tags", schema = new { name = "CyveTor/Tags" } });
        // One change in the old tags timeline, which the merge must carry over with its entity id.
        await ServerFixture.V3PostAsync(yuri, "api/timelines/yuri-old-tags/changes", new
        {
            schema = new { name = "CyveTor/Tags", baseName = "Group" },
            changes = new[] { new { entityId = "yuri-old-1", action = "set", values = new { start = "2026-12-12T08:00:00Z", end = "2026-12-12T09:00:00Z", tagCombination = "Legacy" } } }
        });
        await ServerFixture.V3PostAsync(yuri, "api/timelines", new { timelineKey = "yuri-apps", name = "Apps", schema = new { name = "Application" } });

        await PostFormAsync(yuri, "ui-api/myTimelines/renameDatabase", ("databaseId", "yuri-pc"), ("name", "Yuri's PC"));
        var device = JsonNode.Parse(await yuri.GetStringAsync("ui-api/myTimelines"))!.AsArray().Single(d => d!["databaseId"]!.GetValue<string>() == "yuri-pc")!;
        Assert.Equal(("Yuri's PC", 2), (device["deviceDisplayName"]!.GetValue<string>(), device["noOfTimelines"]!.GetValue<int>()));

        await PostFormAsync(admin, "ui-api/myTimelines/mergeTimeline", ("timelineKey", "yuri-old-tags"));
        var timelines = server.Resolve<Shared.Timelines.ITimelineService>();
        var serverTagChanges = await timelines.GetNewPublicChangesAsync($"ServerTag-{owner.UserId}", null, 10, CancellationToken.None);
        Assert.Equal(["yuri-old-1"], serverTagChanges.Changes.Select(c => c.EntityId));
        Assert.Null(await timelines.GetTimelineAsync("yuri-old-tags"));

        // Clears any screenshot folder set in global settings (the screenshots test leaves one),
        // so screenshots are looked for under the data folder, where the device folder is made
        // below.
        using (var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.Update("screenshots.dir", null);
            await updater.CommitAsync();
        }

        var deviceFolder = Directory.CreateDirectory(Path.Combine(server.DataFolder, "screenshots", owner.UserId.ToString(), "yuri-pc")).FullName;
        var outsideFolder = Directory.CreateDirectory(Path.Combine(server.DataFolder, "yuri-outside")).FullName;
        // screenshots/{userId}/../../yuri-outside resolves to the outside folder; the post
        // succeeds, but that folder must still exist afterwards.
        await PostFormAsync(yuri, "ui-api/myTimelines/deleteScreenshots", ("userId", owner.UserId.ToString()), ("databaseId", "../../yuri-outside"));
        Assert.True(Directory.Exists(outsideFolder));

        // Deleting the device removes its Apps timeline and the screenshot folder made above.
        await PostFormAsync(yuri, "ui-api/myTimelines/deleteDatabase", ("databaseId", "yuri-pc"));
        Assert.Null(await timelines.GetTimelineAsync("yuri-apps"));
        Assert.False(Directory.Exists(deviceFolder));
    }

    /// <summary>
    /// The version check reads the latest version from a stub server on a free port. The URL is
    /// stored, the server is restarted, and the answer is polled until latestVersion appears.
    /// </summary>
    [Fact]
    public async Task VersionCheckNamesTheNewerVersionOfTheUpdateCheckServer()
    {
        var port = ServerFixture.FreePort();
        // Runs the stub script so it serves version 99.2.1; the stub is killed in the finally
        // block.
        using var updateCheckServer = await ServerFixture.StartStubAsync("update-check/update_check_server.py", port, "--version", "99.2.1");
        try
        {
            using (var updater = await server.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
            {
                updater.Update("versionCheck.url", $"http://127.0.0.1:{port}/latest");
                await updater.CommitAsync();
            }

            // Restarts after the commit so the server starts with the stub's URL in its settings.
            server.Restart();
            using var admin = await ClientAsync("admin", ServerFixture.AdminPassword);
            JsonNode? versionInfo = null;
            // Polls up to 50 times, 100 ms apart, for about five seconds, until latestVersion is
            // set; if it never is, the assertion below fails on the null.
            for (var i = 0; i < 50 && versionInfo?["latestVersion"] == null; i++)
            {
                await Task.Delay(100);
                versionInfo = JsonNode.Parse(await admin.GetStringAsync("ui-api/versionCheck"))!;
            }

            Assert.Equal(("99.2.1", true), (versionInfo!["latestVersion"]?.GetValue<string>(), versionInfo["isAdmin"]!.GetValue<bool>()));
        }
        finally
        {
            updateCheckServer.Kill();
        }
    }

    /// <summary>
    /// Returns the response unchecked so callers can assert 400. Unused fields are sent as empty
    /// strings, and allowAppendTags is always "true".
    /// </summary>
    private static Task<HttpResponseMessage> EditTagsAsync(HttpClient client, string inputType, string? manualTags = null, string? fileLocation = null)
    {
        return client.PostAsync("ui-api/tags/editTags", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["inputType"] = inputType, ["manualTags"] = manualTags ?? "", ["fileLocation"] = fileLocation ?? "", ["allowAppendTags"] = "true"
        }));
    }
}
