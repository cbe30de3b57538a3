/*
 * Serves the Scoro plug-in's form endpoints under ui-api/connections/scoro. Each action checks
 * rights where it needs to and hands the posted form to SettingsService, which builds, saves or
 * removes settings and answers with a ConnectionAction. Configuration, the connection test and
 * removal need EditServerSettings. The settings need it only when multitenancy is off. User
 * settings and disconnection assert nothing beyond the class's Authorize. The connection test is
 * the only action that calls Scoro directly, and it reports either outcome as a link to the
 * message page rather than as an error status.
 */
using System.Web;
using CyveTor.Server.Plugins.Scoro.DataAccess;
using CyveTor.Server.Plugins.Scoro.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace CyveTor.Server.Plugins.Scoro.Controllers;

/// <summary>
/// The addresses the Scoro forms post to (ConnectionUrls.ApiAction), forms posted as JSON. The
/// configuration, and without multitenancy the settings, are the administrators' (Operation
/// EditServerSettings); the user settings and the disconnection are each user's own.
/// </summary>
[Authorize]
[Route("ui-api/connections/" + ScoroPlugin.Id)]
public class ScoroController(SettingsService settingsService, DataAccessApi dataAccessApi, IAuthorizationTokenAccessor authorizationTokenAccessor,
    IMultitenancySettings multitenancySettings, TranslationCache translationCache) : Controller
{
    /// <summary>
    /// Built from the plug-in id. Here it is used only for the message-page link of the connection
    /// test.
    /// </summary>
    private readonly ConnectionUrls _connectionUrls = new(ScoroPlugin.Id);

    [HttpGet("configure")]
    public Task<ConnectionForm> GetConfiguration()
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);
        return settingsService.GetConfigurationFormAsync();
    }

    [HttpPost("configure")]
    public Task<ConnectionAction> SaveConfiguration([FromBody] ConfigurationForm form)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);
        return settingsService.SaveConfigurationFormAsync(form);
    }

    /// <summary>
    /// Tries the typed API key, company and subdomain without saving them; the result is shown
    /// through the message page.
    /// </summary>
    [HttpPost("testconnection")]
    public async Task<ConnectionAction> TestConnection([FromBody] ConfigurationForm form, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);
        // Loaded before the try so that both outcomes can use the texts. A failure while loading
        // them is not caught here and reaches the caller.
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        try
        {
            // The form's values are used as typed, so a key can be tried before it is saved. Any
            // exception from this call, or from building the success answer, ends in the catch
            // below.
            await dataAccessApi.TestApiKeyAuthentication(form.CompanyAccountId, form.ApiKey, form.SubDomain, cancellationToken).ConfigureAwait(false);
            // Both outcomes use ErrorDisplay, so the client shows the linked message page either
            // way. Only UrlMessageType.Success marks this one as a success.
            return new ConnectionAction("test connection successful", _connectionUrls.Message(HttpUtility.UrlEncode(translation.Mapper["scoro.testConnectionSuccessful"]),
                UrlMessageType.Success), actionType: ConnectionActionType.ErrorDisplay);
        }
        catch (Exception exception)
        {
            // The exception's message is appended to the translated prefix. When that key is
            // absent, GetValueOrDefault gives null, and string concatenation treats it as empty,
            // leaving just the message. The whole text is URL-encoded into the link.
            return new ConnectionAction("test connection error", _connectionUrls.Message(HttpUtility.UrlEncode(translation.Mapper.GetValueOrDefault("jira.connectionError") + exception.Message)),
                actionType: ConnectionActionType.ErrorDisplay);
        }
    }

    /// <summary>
    /// No operation is asserted here or in the save below, so any authenticated user can reach
    /// them.
    /// </summary>
    [HttpGet("userSettings")]
    public Task<ConnectionForm> GetUserSettings(CancellationToken cancellationToken) => settingsService.GetUserSettingsFormAsync(cancellationToken);

    [HttpPost("userSettings")]
    public Task<ConnectionAction> SaveUserSettings([FromBody] UserSettingsForm form, CancellationToken cancellationToken) =>
        settingsService.SaveUserSettingsFormAsync(form, cancellationToken);

    [HttpGet("settings")]
    public Task<object> GetSettings(CancellationToken cancellationToken)
    {
        // With multitenancy on, nothing is asserted and any authenticated user passes. With it
        // off, the caller needs EditServerSettings.
        AssertMaySetSettings();
        return settingsService.GetSettingsFormAsync(cancellationToken);
    }

    [HttpPost("settings")]
    public Task<ConnectionAction> SaveSettings([FromBody] SettingsForm form)
    {
        AssertMaySetSettings();
        return settingsService.SaveSettingsFormAsync(form);
    }

    /// <summary>
    /// Like the user settings, this needs only an authenticated caller.
    /// </summary>
    [HttpPost("disconnect")]
    public Task<ConnectionAction> Disconnect() => settingsService.DisconnectUserAsync();

    [HttpPost("removeConfiguration")]
    public Task<ConnectionAction> RemoveConfiguration(CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);
        // Guarded like the configuration itself, since it removes the configuration together with
        // the plug-in's stored data.
        return settingsService.RemovePluginConfigurationAndAllDataAsync(cancellationToken);
    }

    private void AssertMaySetSettings()
    {
        if (!multitenancySettings.Enabled)
        {
            authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);
        }
    }
}
