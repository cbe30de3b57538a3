/*
 * Integration tests that drive the server over HTTP through a shared fixture, creating users,
 * signing clients in and checking status codes and JSON bodies from the ui-api endpoints. Some
 * tests resolve server services directly to create a notification or start a long-running task,
 * then observe the effect through the API or the event stream. The default role is changed and
 * then restored in a finally block. One test restarts the server to observe startup cleanup of
 * stored notifications.
 */
using System.Net;
using System.Net.Http.Json;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// xUnit shares one ServerFixture across this collection and does not run its tests in parallel, so
/// any state a test changes on the fixture persists for the tests after it.
/// </summary>
[Collection(ServerCollection.Name)]
public class UiRequestTests(ServerFixture server)
{
    [Fact]
    public async Task UiRequestsAnswerTheSignedInUserAndRefuseUnknownAnonymousAndUnentitledCallers()
    {
        await server.CreateUserAsync("hank", password: "Hank-Pass-8080");
        using var client = server.CreateClient();
        var request = new { operation = "viewAnyTimeline" };

        // The client has no session yet, so the request is rejected with 401 before any
        // authorization check.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("ui-api/requests/HasAnyAuthorizedResources", request)).StatusCode);

        await server.LoginAsync(client, "admin", ServerFixture.AdminPassword);
        Assert.Equal("""{"hasAnyAuthorizedResources":true}""", await (await client.PostAsJsonAsync("ui-api/requests/HasAnyAuthorizedResources", request)).Content.ReadAsStringAsync());
        // An unknown request name gives 404, while a known request with an unknown operation value
        // gives 400.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("ui-api/requests/NoSuchThing", request)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("ui-api/requests/HasAnyAuthorizedResources", new { operation = "noSuchOperation" })).StatusCode);

        using var hank = server.CreateClient();
        await server.LoginAsync(hank, "hank", "Hank-Pass-8080");
        // The same request that returns true for admin returns false for a user without
        // entitlements, rather than an error.
        Assert.Equal("""{"hasAnyAuthorizedResources":false}""", await (await hank.PostAsJsonAsync("ui-api/requests/HasAnyAuthorizedResources", request)).Content.ReadAsStringAsync());

        // Without User_View (the NoUiPermissions role) the same request is forbidden.
        await server.SetDefaultRoleAsync(ServerRole.NoUiPermissions.ServerRoleId);
        try
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await hank.PostAsJsonAsync("ui-api/requests/HasAnyAuthorizedResources", request)).StatusCode);
        }
        finally
        {
            // Restoring the default role in finally keeps the shared fixture usable for later
            // tests even when the assertion fails.
            await server.SetDefaultRoleAsync(null);
        }
    }

    [Fact]
    public async Task NotificationsAreListedMarkedAsReadAndPushedToTheEventStream()
    {
        var user = await server.CreateUserAsync("ida", password: "Ida-Pass-4242");
        using var client = server.CreateClient();
        await server.LoginAsync(client, "ida", "Ida-Pass-4242");

        // ResponseHeadersRead returns as soon as the headers arrive, so the open-ended event
        // stream can be read line by line instead of buffered.
        using var events = await client.GetAsync("ui-api/events", HttpCompletionOption.ResponseHeadersRead);
        using var eventReader = new StreamReader(await events.Content.ReadAsStreamAsync());
        // A server-sent event comment line followed by a blank line marks the connection as
        // established before the notification is created.
        Assert.Equal(": connected", await eventReader.ReadLineAsync());
        Assert.Equal("", await eventReader.ReadLineAsync());

        var notification = await server.Resolve<NotificationService>().CreateAsync(
            new CreateNotification(user.UserId, "test", null, null, NotificationState.Info, "scoro.gettingTasks", null, null), CancellationToken.None);

        // The 10-second bound makes a missing push fail the test rather than hang it.
        Assert.Equal("event: NotificationsSavedEvent", await eventReader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)));

        var listed = Assert.Single((await client.GetFromJsonAsync<NotificationModel[]>("ui-api/notifications"))!);
        // The listed message is translated text for the key "scoro.gettingTasks", not the key
        // itself.
        Assert.Equal(("Getting Scoro tasks…", false), (listed.Message, listed.IsRead));

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("ui-api/notifications/markAsRead", new { notificationIds = new[] { notification.Id } })).StatusCode);
        Assert.True(Assert.Single((await client.GetFromJsonAsync<NotificationModel[]>("ui-api/notifications"))!).IsRead);
    }

    [Fact]
    public async Task CancelLongRunningTaskCancelsTheUsersRunningTask()
    {
        var user = await server.CreateUserAsync("jack", password: "Jack-Pass-1234");
        using var client = server.CreateClient();
        await server.LoginAsync(client, "jack", "Jack-Pass-1234");
        var cancelled = new TaskCompletionSource();

        // The task body finishes only when its token is cancelled, signalling the test through the
        // registration on ct.
        server.Resolve<LongRunningTaskRunner>().StartAndForget(user.UserId, "Test/jack", "scoro.gettingTasks", "scoro.errorGettingTasks", null, async ct =>
        {
            ct.Register(() => cancelled.TrySetResult());
            await Task.Delay(Timeout.Infinite, ct);
        });
        var manager = server.Resolve<LongRunningTaskCancellationManager>();
        Assert.True(manager.IsRunning("Test/jack"));

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("ui-api/requests/CancelLongRunningTask", new { singleInstanceKey = "Test/jack" })).StatusCode);

        await cancelled.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(manager.IsRunning("Test/jack"));
    }

    [Fact]
    public async Task NotificationsOlderThan30DaysAreRemovedAtStart()
    {
        var documentDatabase = server.Resolve<DocumentDatabase>();
        var now = DateTime.UtcNow;
        // The two documents sit 31 and 29 days old, one on each side of the 30-day limit.
        await documentDatabase.SaveAsync("Notification", "900", new Notification { Id = 900, UserId = 1, ContentTranslationKey = "old", UpdatedUtcTime = now.AddDays(-31) }, CancellationToken.None);
        await documentDatabase.SaveAsync("Notification", "901", new Notification { Id = 901, UserId = 1, ContentTranslationKey = "recent", UpdatedUtcTime = now.AddDays(-29) }, CancellationToken.None);

        server.Restart();

        var remaining = Array.Empty<int>();
        // Polls up to 50 times at 100 ms, about 5 seconds, because removal may complete after
        // Restart returns. The loop stops as soon as 900 is gone, and remaining keeps the last
        // result read.
        for (var i = 0; i < 50 && (remaining = await NotificationIdsAsync()).Contains(900); i++)
        {
            await Task.Delay(100);
        }

        Assert.DoesNotContain(900, remaining);
        Assert.Contains(901, remaining);

        // Resolves the database anew on each call rather than reusing the instance obtained before
        // the restart.
        async Task<int[]> NotificationIdsAsync() =>
            (await server.Resolve<DocumentDatabase>().GetAllAsync<Notification>("Notification", CancellationToken.None)).Select(n => n.Id).ToArray();
    }

    /// <summary>
    /// Declares only the fields the assertions read from the notifications response.
    /// </summary>
    private record NotificationModel(int Id, string Message, bool IsRead);
}
