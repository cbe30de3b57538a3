/*
 * Serves the general settings model to authenticated clients with ETag revalidation, and saves the
 * theme and left menu state into global app settings. Each save action opens a settings updater,
 * sets one value and commits it.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using Oblatix.CyveTor.Shared.UserSettings.Extensions.Theme;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

[Route("ui-api/generalSettings")]
public class GeneralSettingsController : Controller
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly GeneralSettingsControllerService _generalSettingsControllerService;
    private readonly IUserAccessor _userAccessor;

    public GeneralSettingsController(GlobalAppSettings globalAppSettings, IUserAccessor userAccessor, GeneralSettingsControllerService generalSettingsControllerService)
    {
        _globalAppSettings = globalAppSettings;
        _userAccessor = userAccessor;
        _generalSettingsControllerService = generalSettingsControllerService;
    }

    [Authorize]
    [HttpGet]
    [Route("")]
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var model = await _generalSettingsControllerService.CreateGeneralSettingsAsync(_userAccessor.User, cancellationToken);

        // The ETag is a Base64 hash of the model's JSON, wrapped in double quotes as the header
        // format requires.
        var hashValue = $"\"{model.ToJson().GetHashAsBase64String()}\"";

        // The header is added before the comparison, so a 304 response also carries it.
        this.Response.Headers.Append(HeaderNames.ETag, hashValue);

        // Only an exact string match with If-None-Match counts; a list of tags or a weak tag falls
        // through to a full response.
        if (hashValue == this.Request.Headers[HeaderNames.IfNoneMatch])
        {
            return new StatusCodeResult(StatusCodes.Status304NotModified);
        }
        
        return new ObjectResult(model);
    }

    [Authorize]
    [HttpPost]
    [Route("saveTheme")]
    public async Task SaveTheme(bool darkTheme)
    {
        // CancellationToken.None is passed, so aborting the request does not cancel the update;
        // the updater is disposed after the commit.
        using var updater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);

        // Only Dark or Light can be saved here, so saving replaces an Automatic theme, which
        // GeneralSettings reports as null.
        updater.SetDisplayTheme(darkTheme ? Themes.Dark : Themes.Light);

        await updater.CommitAsync(CancellationToken.None);
    }

    [Authorize]
    [HttpPost]
    [Route("saveLeftMenuCollapsed")]
    public async Task SaveLeftMenuCollapsed(bool isLeftMenuCollapsed)
    {
        using var updater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);

        updater.SetIsLeftMenuCollapsed(isLeftMenuCollapsed);

        await updater.CommitAsync(CancellationToken.None);
    }
}
