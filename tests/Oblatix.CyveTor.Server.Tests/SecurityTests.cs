/*
 * Exercises the server's own sign-in and account endpoints over HTTP against the program that
 * ServerFixture runs. It covers cookie login, the versioned API home, logout, the password policy,
 * setting a password through a lock secret, and which roles may sign in. Most tests sign in on
 * their own cookie client from CreateClient, so one test's sign-in never carries into another.
 * Users created here are not removed, so each test uses names of its own.
 */
using System.Net;
using System.Net.Http.Json;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// Shares the one ServerFixture instance of the collection with the other server test classes, so
/// the same running program and data folder serve them all.
/// </summary>
[Collection(ServerCollection.Name)]
public class SecurityTests(ServerFixture server)
{
    [Fact]
    public async Task FirstAdministratorSignsInAndWrongOrEmptyPasswordsAreRefused()
    {
        using var client = server.CreateClient();

        // A wrong password and an empty one both answer 401, not 400.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(client, "admin", "wrong-password")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(client, "admin", "")).StatusCode);
        // The settings configure the administrator as "Admin", and both "admin" and "ADMIN" sign
        // in, so the username is matched without regard to case.
        var response = await server.LoginAsync(client, "ADMIN", ServerFixture.AdminPassword);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // A successful sign-in sets the CyveTor.Auth cookie, which the client's own
        // CookieContainer then sends on later requests.
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("CyveTor.Auth="));
    }

    [Fact]
    public async Task ApiHomeNeedsTheCookieAndAnswersItsLinksInBothVersions()
    {
        using var client = server.CreateClient();
        // A fresh client has no cookie yet, so the API home answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api")).StatusCode);

        await server.LoginAsync(client, "admin", ServerFixture.AdminPassword);

        var v3 = await client.GetFromJsonAsync<HomeModel>("api");
        Assert.Equal(new Uri(client.BaseAddress!, "api/environments").ToString(), v3!.Links["environments"]);

        using var request = new HttpRequestMessage(HttpMethod.Get, "api");
        // The v2 vendor media type selects the older home, which links tagCombinationList and has
        // no environments link.
        request.Headers.Add("Accept", "application/vnd.cyvetor.v2+json");
        var v2 = await (await client.SendAsync(request)).Content.ReadFromJsonAsync<HomeModel>();
        Assert.Equal(new Uri(client.BaseAddress!, "api/tagCombinationList").ToString(), v2!.Links["tagCombinationList"]);
        Assert.False(v2.Links.ContainsKey("environments"));
    }

    [Fact]
    public async Task LogoutAnswersTheAuthenticationTypeAndEndsTheSignIn()
    {
        using var client = server.CreateClient();
        await server.LoginAsync(client, "admin", ServerFixture.AdminPassword);

        // Logout answers the configured authentication type as plain text, the "CyveTor" written
        // to web.authentication.type in the settings.
        Assert.Equal("CyveTor", await client.GetStringAsync("ui-api/account/logout"));
        // The same client is refused afterwards, so logout ended the sign-in that its cookie
        // carried.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api")).StatusCode);
    }

    [Fact]
    public async Task ValidatePasswordJudgesAgainstThePolicy()
    {
        // "shortpw" has 7 characters, one under the minimum named in the message;
        // "carol.carol.carol" repeats the username sent with it.
        var weak = await PostValidateAsync("shortpw");
        var containsName = await PostValidateAsync("carol.carol.carol");
        var strong = await PostValidateAsync("vXk3!pq9Lm#2");

        Assert.False(weak.Success);
        Assert.Contains("8 characters", weak.Message);
        Assert.False(containsName.Success);
        Assert.True(strong.Success);

        async Task<ValidateResult> PostValidateAsync(string password) =>
            (await (await server.Client.PostAsJsonAsync("ui-api/account/validatePassword", new { username = "carol", password }))
                .Content.ReadFromJsonAsync<ValidateResult>())!;
    }

    [Fact]
    public async Task LockSecretSetsThePasswordAndTheUserThenSignsIn()
    {
        // Dave is stored with a lock secret and no password, so he cannot sign in until the secret
        // is used.
        await server.CreateUserAsync("dave", lockSecret: "lock-secret-dave");
        using var client = server.CreateClient();

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("ui-api/account/setPassword/unknown-secret")).StatusCode);
        Assert.Equal("dave", (await client.GetFromJsonAsync<SetPasswordUserModel>("ui-api/account/setPassword/lock-secret-dave"))!.Username);
        // Before a password is set through the secret, any password is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(client, "dave", "Dave-New-Pass-77")).StatusCode);

        // A password equal to the username is rejected with 400, and the secret stays usable for
        // the next post.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("ui-api/account/setPassword/lock-secret-dave", new { password = "dave" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("ui-api/account/setPassword/lock-secret-dave", new { password = "Dave-New-Pass-77" })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(client, "dave", "Dave-New-Pass-77")).StatusCode);
        // Once used, the secret is gone and answers 404 like an unknown one.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("ui-api/account/setPassword/lock-secret-dave")).StatusCode);
    }

    [Fact]
    public async Task RolesDecideWhoMaySignIn()
    {
        await server.CreateUserAsync("erin", password: "Erin-Pass-5150");
        await server.CreateUserAsync("frank", password: "Frank-Pass-5150", archived: true);
        var gina = await server.CreateUserAsync("gina", password: "Gina-Pass-5150");
        // Gina belongs only to the ContentReader role on the "reports" collection, not to any
        // server role directly.
        await server.Resolve<ServerRoleDatabase>().AddMembersAsync(
            new ResourceRoleKey(new ResourceKey(ResourceType.Collection, "reports"), ServerRole.ContentReader.ServerRoleId), CancellationToken.None, gina.UserId);

        using var client = server.CreateClient();
        // The default role (RegularUser) lets a user sign in; an archived member of it cannot.
        Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(client, "erin", "Erin-Pass-5150")).StatusCode);
        // An archived user with the right password gets 403 rather than 401: the credentials match
        // but the sign-in is refused.
        Assert.Equal(HttpStatusCode.Forbidden, (await server.LoginAsync(client, "frank", "Frank-Pass-5150")).StatusCode);

        // With NoUiPermissions as the default role, a user with no other role loses the right to
        // sign in.
        await server.SetDefaultRoleAsync(ServerRole.NoUiPermissions.ServerRoleId);
        try
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await server.LoginAsync(client, "erin", "Erin-Pass-5150")).StatusCode);
            // A member of a collection role gets the regular user's server rights.
            Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(client, "gina", "Gina-Pass-5150")).StatusCode);
        }
        finally
        {
            // Clearing the setting restores the default role for later tests, even if an assertion
            // above fails.
            await server.SetDefaultRoleAsync(null);
        }

        Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(client, "erin", "Erin-Pass-5150")).StatusCode);
    }

    /// <summary>
    /// Only the fields these tests read are declared; the JSON answers are bound to them by name.
    /// </summary>
    private record HomeModel(Dictionary<string, string> Links);

    private record ValidateResult(string Message, bool Success);

    private record SetPasswordUserModel(string Name, string Username);
}
