using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Autofac;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Server.Web;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// Starts the program once, as Main does, on a free loopback port and an empty data folder.
/// </summary>
public class ServerFixture : IDisposable
{
    private readonly string[] _arguments;
    private IWebHost _host;

    public ServerFixture()
        : this(""" "api.maxSupportedVersion": 4, "admin.username": "Admin", "admin.password": "Fixture-Admin-Pass-1", "mcp.enabled": true """)
    {
    }

    protected ServerFixture(string settings)
    {
        DataFolder = Directory.CreateTempSubdirectory("cyvetor-tests").FullName;
        _arguments = ["--settings", WriteSettings(DataFolder, FreePort(), settings), "--dataFolder", DataFolder];

        // The test assembly's controllers (a body echo) are served beside the program's.
        if (!Startup.ApplicationParts.Contains(typeof(ServerFixture).Assembly))
        {
            Startup.ApplicationParts.Add(typeof(ServerFixture).Assembly);
        }

        _host = StartHost();
        Client = new HttpClient { BaseAddress = new Uri(_host.Url + "/") };
        WaitUntilStarted();
    }

    public string DataFolder { get; }

    public HttpClient Client { get; }

    public const string AdminPassword = "Fixture-Admin-Pass-1";

    public T Resolve<T>() where T : notnull => Startup.Container.Resolve<T>();

    /// <summary>
    /// A client of its own, with its own cookies.
    /// </summary>
    public HttpClient CreateClient() => new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Client.BaseAddress };

    /// <summary>
    /// Signs in through ui-api/account/login; the client keeps the cookie.
    /// </summary>
    public async Task<HttpResponseMessage> LoginAsync(HttpClient client, string? username, string? password)
    {
        return await client.PostAsync("ui-api/account/login", JsonContent.Create(new { username, password }));
    }

    /// <summary>
    /// Stops the program and starts it again on the same settings and data folder.
    /// </summary>
    public void Restart()
    {
        _host.Stop("Restart");
        _host = StartHost();
        WaitUntilStarted();
    }

    public async Task SetDefaultRoleAsync(int? roleId)
    {
        using var updater = await Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        updater.Update("permissions.defaultServerRoleId", roleId);
        await updater.CommitAsync();
        // Role changes reach the rights cache in the background.
        await Resolve<AuthorizerCache>().RefreshIfStaleAsync(TimeSpan.Zero);
    }

    /// <summary>
    /// A user of the server's own sign-in, stored through the program's user database.
    /// </summary>
    public Task<ServerUser> CreateUserAsync(string username, string? password = null, string? lockSecret = null, bool archived = false)
    {
        return Resolve<IUserDatabase>().SaveAsync(new ServerUser
        {
            UserType = "CyveTor",
            UserKey = username,
            Username = username,
            Name = username,
            DisplayName = username,
            Password = password == null ? null : Resolve<PasswordHasher>().HashPassword(password),
            LockSecret = EncryptionHelper.Encrypt(lockSecret),
            CookieSecret = EncryptionHelper.Encrypt(username + "-cookie"),
            ActiveStatus = archived ? ServerUser.EActiveStatus.Archived : ServerUser.EActiveStatus.Active
        }, CancellationToken.None);
    }

    private IWebHost StartHost() => Program.Start(_arguments) ?? throw new InvalidOperationException("The server did not start.");

    /// <summary>
    /// A client signed in as the user.
    /// </summary>
    public async Task<HttpClient> SignInAsync(string username, string password)
    {
        var client = CreateClient();
        (await LoginAsync(client, username, password)).EnsureSuccessStatusCode();
        return client;
    }

    public static Task<HttpResponseMessage> PostRequestAsync(HttpClient client, string request, object body) => client.PostAsJsonAsync($"ui-api/requests/{request}", body);

    /// <summary>
    /// Posts the UI request, expects the status, and gives the answer (an empty object for another
    /// status than 200).
    /// </summary>
    public static async Task<System.Text.Json.Nodes.JsonNode> RequestAsync(HttpClient client, string request, object body, HttpStatusCode status = HttpStatusCode.OK)
    {
        var response = await PostRequestAsync(client, request, body);
        Assert.Equal(status, response.StatusCode);
        return status == HttpStatusCode.OK ? System.Text.Json.Nodes.JsonNode.Parse(await response.Content.ReadAsStringAsync())! : new System.Text.Json.Nodes.JsonObject();
    }

    /// <summary>
    /// Sets the approved tag combinations (none: every tag is approved).
    /// </summary>
    public static async Task SetTagListAsync(HttpClient admin, params string[] tagCombinations)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "api/tagCombinationList") { Content = JsonContent.Create(new { tagCombinations }) };
        request.Headers.Accept.ParseAdd("application/vnd.cyvetor.v2+json");
        request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/vnd.cyvetor.v2+json");
        (await admin.SendAsync(request)).EnsureSuccessStatusCode();
    }

    public static async Task V3PostAsync(HttpClient client, string path, object body)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(body) };
        request.Headers.Accept.ParseAdd("application/vnd.cyvetor.v3+json");
        (await client.SendAsync(request)).EnsureSuccessStatusCode();
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Starts a stand-in of stubs/ on the port and waits until it takes connections.
    /// </summary>
    public static async Task<System.Diagnostics.Process> StartStubAsync(string script, int port, params string[] arguments)
    {
        var folder = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(folder, "stubs")))
        {
            folder = Path.GetDirectoryName(folder)!;
        }

        var stub = System.Diagnostics.Process.Start("/usr/bin/python3", [Path.Combine(folder, "stubs", script), "--port", port.ToString(), .. arguments]);
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(IPAddress.Loopback, port);
                break;
            }
            catch (SocketException)
            {
                await Task.Delay(100);
            }
        }

        return stub;
    }

    public static string WriteSettings(string folder, int port, string more = "")
    {
        var file = Path.Combine(folder, "settings.json");
        File.WriteAllText(file, $$"""
            {
              "web.host.hostName": "127.0.0.1",
              "web.host.portNumber": {{port}},
              "web.authentication.type": "CyveTor"{{(more == "" ? "" : "," + more)}}
            }
            """);
        return file;
    }

    private void WaitUntilStarted()
    {
        for (var i = 0; i < 300; i++)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "serverStarting/getState");
            request.Headers.Add("CyveTor-Refresh", "true");

            if (Client.Send(request).Content.ReadAsStringAsync().Result == nameof(StartupServicesState.Started))
            {
                return;
            }

            Thread.Sleep(100);
        }

        throw new TimeoutException("The startup services did not finish.");
    }

    public virtual void Dispose()
    {
        _host.Stop("Tests done");
        Client.Dispose();
        Directory.Delete(DataFolder, true);
    }
}

/// <summary>
/// The test servers share the program's static start-up state, so only one runs at a time.
/// </summary>
[CollectionDefinition(Name)]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
    public const string Name = "Server";
}
