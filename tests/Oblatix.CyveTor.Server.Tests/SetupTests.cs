/*
 * Renders the setup wizard's Blazor pages with bUnit, backed by the running program's services,
 * and checks that a choice made on a page lands in the global settings or the settings file.
 * SetupPages builds the test context over the program's container and puts the settings file back
 * afterwards. Each test therefore changes state shared with the other tests, and undoes file
 * changes in a finally block.
 */
using Autofac.Extensions.DependencyInjection;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Language;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.PortNumber;
using Oblatix.CyveTor.Shared.AppSettings;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// The setup pages rendered with the running program's services (bUnit stands in for the browser).
/// </summary>
[Collection(ServerCollection.Name)]
public class SetupTests(ServerFixture server)
{
    [Fact]
    public void LanguageIsSavedAndShownOnTheIndexCard()
    {
        using var context = SetupPages.CreateContext();
        var page = context.Render<Language>();

        // Picking "en" and pressing OK saves the language and navigates back to the setup index.
        page.WaitForElement("select").Change("en");
        page.Find("button.ok").Click();

        page.WaitForAssertion(() => Assert.EndsWith("/setup", context.Services.GetRequiredService<NavigationManager>().Uri));
        // The choice is stored in the global scope under display.language.
        Assert.Equal("en", server.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<string>("display.language"));
        var index = context.Render<Setup.Pages.Index>();
        // The index card shows the language's display name, "English", not the code that was
        // saved.
        index.WaitForAssertion(() => Assert.Equal("English", index.Find("#globe .value").TextContent));
    }

    [Fact]
    public void PortNumberAndAuthenticationTypeAreWrittenToTheSettingsFile()
    {
        var settingsFile = server.Resolve<SettingsFileUpdater>();
        // The file's settings before the test are kept so that RestoreSettingsFile can undo both
        // page changes.
        var original = settingsFile.GetSnapshot().GetDynamicSettings();
        using var context = SetupPages.CreateContext();
        try
        {
            var port = context.Render<PortNumber>();
            port.WaitForElement("input[placeholder='8080']").Change("18999");
            port.Find("button.next").Click();
            // The port typed into the page is read back from the settings file as the string
            // "18999".
            port.WaitForAssertion(() => Assert.Equal("18999", settingsFile.GetSnapshot().Get<string>("web.host.portNumber")));

            var authentication = context.Render<Setup.Pages.ConfigPages.Authentication.Authentication>();
            // Choosing Windows removes web.authentication.type from the file, replacing the
            // "CyveTor" that the fixture wrote.
            authentication.WaitForElement("input[value='Windows']").Change("Windows");
            authentication.Find("button.next").Click();
            authentication.WaitForAssertion(() => Assert.Null(settingsFile.GetSnapshot().Get<string>("web.authentication.type")));
            Assert.Contains("18999", File.ReadAllText(server.Resolve<GlobalAppSettings>().SettingsFilePath!));
        }
        finally
        {
            // Restarts and later tests read the same settings file, so it is restored even when an
            // assertion fails.
            SetupPages.RestoreSettingsFile(settingsFile, original);
        }
    }
}

public static class SetupPages
{
    public static BunitContext CreateContext()
    {
        var context = new BunitContext();
        // Loose mode answers JavaScript calls that no test has set up with default values.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddLogging();
        // A child lifetime scope of the program's Autofac container answers every service that
        // bUnit's own container lacks.
        var program = new AutofacServiceProvider(Startup.Container.BeginLifetimeScope());
        context.Services.AddFallbackServiceProvider(program);
        // bUnit's own container answers every IEnumerable itself, so the cards come from the program's.
        context.Services.AddSingleton(_ => program.GetServices<IConfigSummary>());
        return context;
    }

    /// <summary>
    /// Updates every key found now or in the original: a key only in the original gets its old
    /// value back, and one added since is set to null. For example, web.authentication.type,
    /// removed by the Authentication page, is written back.
    /// </summary>
    public static void RestoreSettingsFile(SettingsFileUpdater settingsFile, DynamicSettings original)
    {
        // Blocks on the asynchronous calls because callers run it from the finally block of a
        // synchronous test.
        using var updater = settingsFile.GetUpdaterAsync().Result;
        foreach (var key in settingsFile.GetSnapshot().GetDynamicSettings().Select(kv => kv.Key).Union(original.Select(kv => kv.Key)).ToArray())
        {
            updater.Update(key, original.TryGetValue(key, out var value) ? value : null);
        }
        updater.CommitAsync().Wait();
    }
}
