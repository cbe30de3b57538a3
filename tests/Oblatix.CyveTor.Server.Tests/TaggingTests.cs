/*
 * Tests how the admin's tag combination list decides which tags count as approved. The list is
 * saved through api/tagCombinationList with a v2 media type. Approval is checked two ways: through
 * the UI GetTags request, over tag activities posted to a Tag timeline with the v3 API, and
 * directly through IApprovedTagsContainerReader inside a user context scope. Matching of
 * combinations ignores case and tag order.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class TaggingTests(ServerFixture server)
{
    [Fact]
    public async Task AvailableTagsAreTheRecentTagsThatTheListApproves()
    {
        await server.CreateUserAsync("ines", password: "Ines-Pass-8642");
        using var ines = server.CreateClient();
        Assert.Equal(System.Net.HttpStatusCode.OK, (await server.LoginAsync(ines, "ines", "Ines-Pass-8642")).StatusCode);
        // The environment header names the device. Timelines created by this client are recorded
        // under "ines-pc".
        ines.DefaultRequestHeaders.Add("CyveTor-Env-EnvironmentId", "ines-pc");
        // No timelineKey is sent, so the server assigns one, which is read from the response
        // below.
        var tagTimeline = await ines.PostAsync("api/timelines", V3(new { name = "Tags", schema = new { name = "Tag" } }));
        Assert.True(tagTimeline.IsSuccessStatusCode, tagTimeline.StatusCode + await tagTimeline.Content.ReadAsStringAsync());
        var key = JsonNode.Parse(await tagTimeline.Content.ReadAsStringAsync())!["timelineKey"]!.GetValue<string>();
        // The first and third activities hold the same tags, differing only in case and order.
        await ines.PostAsync($"api/timelines/{key}/changes", V3(new
        {
            schema = new { name = "Tag", baseName = "Group" },
            changes = new[]
            {
                TagActivity("a1", 8, "Project A, Design", "mockups"),
                TagActivity("a2", 9, "Project C", "calls"),
                TagActivity("a3", 10, "design, project a", "review")
            }
        }));
        // The list is saved after the activities exist, so the filtering checked below happens
        // when tags are read.
        await SaveListAsync("Project A, Design", "Project B");

        var response = await ines.PostAsJsonAsync("ui-api/requests/GetTags", new { includeExternalSources = false });
        var tags = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;

        // serverTags returns the saved list in the order it was saved.
        Assert.Equal(["Project A, Design", "Project B"], tags["serverTags"]!.AsArray().Select(t => t!.GetValue<string>()));
        var recent = tags["tags"]!.AsArray().Single()!;
        // Project C is not on the list and is dropped. The two Project A Design activities merge
        // into one entry with count 2, carrying the notes of the later 10:00 activity.
        Assert.Equal(("review", 2), (recent["notes"]!.GetValue<string>(), recent["count"]!.GetValue<int>()));
    }

    [Fact]
    public async Task TagsOutsideTheUsersListAreNotApproved()
    {
        var user = await server.CreateUserAsync("jonas", password: "Jonas-Pass-9753");
        var reader = server.Resolve<IApprovedTagsContainerReader>();
        var userContext = await server.Resolve<UserContextFactory>().CreateAsync(user);

        // An empty list approves any tag, as the next assertion shows.
        await SaveListAsync();
        // The reader answers for the user in the current user context, so each read is made inside
        // a scope created for jonas.
        using (server.Resolve<IUserContextScopeFactory>().Create(userContext))
        {
            Assert.True((await reader.GetAsync(null, CancellationToken.None)).IsApproved(["Anything"]));
        }

        await SaveListAsync("Project A, Design");
        using (server.Resolve<IUserContextScopeFactory>().Create(userContext))
        {
            var approvedTags = await reader.GetAsync(null, CancellationToken.None);
            // "design" and "Project A" are approved against "Project A, Design", so matching
            // ignores case and order.
            Assert.True(approvedTags.IsApproved(["design", "Project A"]));
            // Project B is not on the list, so the whole combination is refused even though Design
            // is.
            Assert.False(approvedTags.IsApproved(["Design", "Project B"]));
        }
    }

    /// <summary>
    /// Signs the admin in on a fresh client for each call and replaces the list with the given
    /// combinations; no arguments save an empty list. A failing status ends the test.
    /// </summary>
    private async Task SaveListAsync(params string[] tagCombinations)
    {
        using var admin = server.CreateClient();
        await server.LoginAsync(admin, "admin", ServerFixture.AdminPassword);
        var saved = await admin.PostAsync("api/tagCombinationList",
            JsonContent.Create(new { tagCombinations }, new MediaTypeHeaderValue("application/vnd.cyvetor.v2+json")));
        saved.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Builds a "set" change for a 50-minute interval on 2026-12-13, starting at the given UTC
    /// hour.
    /// </summary>
    private static object TagActivity(string entityId, int hour, string tagCombination, string notes) =>
        new { entityId, action = "set", values = new { start = $"2026-12-13T{hour:00}:00:00Z", end = $"2026-12-13T{hour:00}:50:00Z", tagCombination, notes } };

    private static JsonContent V3(object body) => JsonContent.Create(body, new MediaTypeHeaderValue(ApiV3Tests.MediaType));
}
