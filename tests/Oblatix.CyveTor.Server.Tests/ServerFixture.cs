using System.Net;
using System.Net.Sockets;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Web;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// Starts the program once, as Main does, on a free loopback port and an empty data folder.
/// </summary>
public class ServerFixture : IDisposable
{
    private readonly IWebHost _host;

    public ServerFixture()
    {
        DataFolder = Directory.CreateTempSubdirectory("cyvetor-tests").FullName;
        var settingsFile = WriteSettings(DataFolder, FreePort(), """ "api.maxSupportedVersion": 4 """);

        // The test assembly's controllers (a body echo) are served beside the program's.
        Startup.ApplicationParts.Add(typeof(ServerFixture).Assembly);
        _host = Program.Start(["--settings", settingsFile, "--dataFolder", DataFolder])
                ?? throw new InvalidOperationException("The server did not start.");

        Client = new HttpClient { BaseAddress = new Uri(_host.Url + "/") };
        WaitUntilStarted();
    }

    public string DataFolder { get; }

    public HttpClient Client { get; }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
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

    public void Dispose()
    {
        _host.Stop("Tests done");
        Client.Dispose();
        Directory.Delete(DataFolder, true);
    }
}

[CollectionDefinition(Name)]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
    public const string Name = "Server";
}
