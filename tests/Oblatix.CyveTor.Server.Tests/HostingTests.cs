/*
 * These tests check the hosting pipeline of a running server. They cover the startup state page,
 * the application and version headers, the limits on API versions in the Accept header and the
 * minimum server version, and gzip request bodies. Most tests share the server of ServerFixture
 * through its HttpClient. The last test starts the program as a separate process instead.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Autofac;
using Oblatix.CyveTor.Server.Hosting;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// The collection shares one server between test classes, so state changed here is seen by the
/// others until it is put back.
/// </summary>
[Collection(ServerCollection.Name)]
public class HostingTests(ServerFixture server)
{
    private readonly HttpClient _client = server.Client;

    [Fact]
    public async Task ServerStartingStateIsStartedAndEarlierRequestsGetTheStartingPage()
    {
        Assert.Equal("""{"state":"Started"}""", await _client.GetStringAsync("serverStarting/getState"));

        // Setting the startup state on the server's container makes requests behave as if services
        // were still starting.
        var state = Startup.Container.Resolve<StartupServicesStateAccessor>();
        state.State = StartupServicesState.Starting;
        try
        {
            // While starting, an ordinary API call gets an HTML page instead of its normal answer.
            var page = await _client.GetAsync("ui-api/public/authenticationType");
            Assert.Equal("text/html", page.Content.Headers.ContentType!.MediaType);
            Assert.Contains("The server is starting", await page.Content.ReadAsStringAsync());

            using var refresh = new HttpRequestMessage(HttpMethod.Get, "ui-api/public/authenticationType");
            // With this header the same call gets the plain word "Starting" instead of the page.
            refresh.Headers.Add("CyveTor-Refresh", "true");
            Assert.Equal("Starting", await (await _client.SendAsync(refresh)).Content.ReadAsStringAsync());
        }
        finally
        {
            // The shared state is restored even when an assertion fails, so later tests get normal
            // answers.
            state.State = StartupServicesState.Started;
        }
    }

    [Fact]
    public async Task AuthenticationTypeAnswersTheConfiguredType()
    {
        Assert.Equal("CyveTor", await _client.GetStringAsync("ui-api/public/authenticationType"));
    }

    [Fact]
    public async Task EveryResponseNamesTheApplicationAndVersionTwoRequestsGetTheServerVersion()
    {
        var plain = await _client.GetAsync("ui-api/public/authenticationType");
        Assert.StartsWith("Oblatix.CyveTor.Server;", plain.Headers.GetValues("CyveTor-Env-Application").Single());
        // Without a versioned Accept header, no server version header is sent.
        Assert.False(plain.Headers.Contains("CyveTor-Server-Version"));

        var v2 = await SendAsync("application/vnd.cyvetor.v2+json");
        // The version sent back is the version of the server assembly.
        Assert.Equal(typeof(Program).Assembly.GetName().Version!.ToString(), v2.Headers.GetValues("CyveTor-Server-Version").Single());
    }

    [Fact]
    public async Task ApiVersionsOutsideTheSettingsBoundsAndNewerMinimumServerVersionsAreRefused()
    {
        // Versions above the maximum and below the minimum both get 415.
        Assert.Equal(HttpStatusCode.UnsupportedMediaType, (await SendAsync("application/vnd.cyvetor.v9+json")).StatusCode);
        Assert.Equal(HttpStatusCode.UnsupportedMediaType, (await SendAsync("application/vnd.cyvetor.v1+json")).StatusCode);
        // api.maxSupportedVersion is 4 in the fixture's settings.
        Assert.Equal(HttpStatusCode.OK, (await SendAsync("application/vnd.cyvetor.v4+json")).StatusCode);

        using var request = new HttpRequestMessage(HttpMethod.Get, "ui-api/public/authenticationType");
        // A client asking for a server newer than this one gets 412 with a text naming the header.
        request.Headers.Add("Min-Server-Version", "999.0");
        var response = await _client.SendAsync(request);
        Assert.Equal(HttpStatusCode.PreconditionFailed, response.StatusCode);
        Assert.Equal("Precondition failed: Min-Server-Version", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task GzipRequestBodyReachesTheActionDecompressed()
    {
        var compressed = new MemoryStream();
        // The stream is left open so it can still be read after the gzip stream is disposed.
        // Disposing the gzip stream writes out the rest of the compressed data.
        await using (var gzip = new GZipStream(compressed, CompressionLevel.Optimal, true))
        {
            await gzip.WriteAsync(Encoding.UTF8.GetBytes("""{"name":"compressed"}"""));
        }

        var content = new ByteArrayContent(compressed.ToArray());
        content.Headers.ContentEncoding.Add("gzip");
        // The echo action answers the body it receives, so this shows the server decompressed it
        // before the action ran.
        var response = await _client.PostAsync("test/echo", content);

        Assert.Equal("""{"name":"compressed"}""", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The program as a process of its own: it prints its address, creates the administrator
    /// named on the command line, and stops cleanly on SIGTERM.
    /// </summary>
    [Fact]
    public async Task ProgramPrintsItsAddressAddsTheCommandLineAdministratorAndStopsCleanlyOnSigterm()
    {
        // The process gets its own data folder and settings, so it doesn't touch the shared
        // fixture's files.
        var folder = Directory.CreateTempSubdirectory("cyvetor-process").FullName;
        try
        {
            var port = ServerFixture.FreePort();
            var settingsFile = ServerFixture.WriteSettings(folder, port);
            var output = new StringBuilder();
            var listening = new ManualResetEventSlim();
            using var process = Process.Start(new ProcessStartInfo("dotnet",
                [Path.Combine(AppContext.BaseDirectory, "Oblatix.CyveTor.Server.dll"), "--settings", settingsFile, "--dataFolder", folder,
                 "--addAdmin", "true", "--username", "cli-admin", "--password", "Cli-Admin-Pass-9"])
            {
                RedirectStandardOutput = true
            })!;
            // Output lines arrive on another thread, so the builder is locked. The wait is
            // released when the listening line appears.
            process.OutputDataReceived += (_, e) =>
            {
                lock (output) output.AppendLine(e.Data);
                if (e.Data?.StartsWith("Listening on: http://127.0.0.1:") == true) listening.Set();
            };
            process.BeginOutputReadLine();

            // Waits up to 60 seconds and shows the collected output if the server never starts
            // listening.
            Assert.True(listening.Wait(TimeSpan.FromSeconds(60)), output.ToString());
            using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            HttpStatusCode status;
            // The administrator is added by a startup service, which may still be running.
            for (var i = 0; (status = (await client.PostAsync("ui-api/account/login", JsonContent.Create(new { username = "cli-admin", password = "Cli-Admin-Pass-9" }))).StatusCode) != HttpStatusCode.OK && i < 100; i++)
            {
                await Task.Delay(100);
            }
            Assert.Equal(HttpStatusCode.OK, status);
            // Sends SIGTERM through the kill command, so this test needs a Unix-like system.
            Process.Start("kill", ["-TERM", process.Id.ToString()])!.WaitForExit();

            Assert.True(process.WaitForExit(30000), output.ToString());
            Assert.Equal(0, process.ExitCode);
            // The timed wait can return before the redirected output is fully read. The wait with
            // no timeout also waits for the output to end, so the last lines are in the builder.
            process.WaitForExit();
            Assert.Contains("Stopped listening", output.ToString());
        }
        finally
        {
            // Deletes the temporary folder even if the test fails.
            Directory.Delete(folder, true);
        }
    }

    private Task<HttpResponseMessage> SendAsync(string accept)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "ui-api/public/authenticationType");
        // The vendor media type is added as given, without the client parsing it.
        request.Headers.TryAddWithoutValidation("Accept", accept);
        return _client.SendAsync(request);
    }
}
