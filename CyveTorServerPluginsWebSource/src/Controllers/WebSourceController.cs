using CyveTor.Server.Plugins.WebSource.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.Connections.Forms;

namespace CyveTor.Server.Plugins.WebSource.Controllers;

/// <summary>
/// The addresses the web source forms post to (ConnectionUrls.ApiAction): the settings form of a
/// connection, its test and its disconnection. Forms are posted as JSON ({"title", "url"}).
/// </summary>
[Authorize]
[Route("ui-api/connections/" + WebSourceModule.PluginId)]
public class WebSourceController(SettingsService settingsService) : Controller
{
    [HttpGet("settings/{id}")]
    public Task<ConnectionForm> GetSettings(string id, CancellationToken cancellationToken) => settingsService.GetSettingsFormAsync(id, cancellationToken);

    [HttpPost("settings/{id}")]
    public Task<ConnectionAction> SaveSettings(string id, [FromBody] SettingsForm form, CancellationToken cancellationToken) =>
        settingsService.SaveSettingsFormAsync(form, id, cancellationToken);

    [HttpPost("testConnection")]
    public Task<ConnectionAction> TestConnection([FromBody] SettingsForm form, CancellationToken cancellationToken) =>
        settingsService.TestConnectionAsync(form, cancellationToken);

    [HttpPost("disconnect/{id}")]
    public Task<ConnectionAction> Disconnect(string id) => settingsService.DisconnectUserAsync(id);
}
