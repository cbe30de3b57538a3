/*
 * Reports the running application version to the signed-in web UI. It also reports a newer version
 * when the version checker knows of one, and whether the caller's token grants the admin
 * operation. Each request reads the checker's LatestVersion and the current token, and returns a
 * plain VersionInfo object.
 */
using Oblatix.CyveTor.Server.LatestVersionChecks;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.SystemInformation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.VersionInfo;

[Route("ui-api/versionCheck")]
public class VersionCheckController : Controller
{
    readonly LatestVersionChecker _latestVersionChecker;
    readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public VersionCheckController(LatestVersionChecker latestVersionChecker, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _latestVersionChecker = latestVersionChecker;
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    [Authorize]
    [HttpGet]
    public VersionInfo Get(CancellationToken cancellationToken)
    {
        string currentVersion = SystemInfo.Current.ApplicationVersionString;
        string? latestVersion = currentVersion;

        // LatestVersion stays null when the checker holds no version. It becomes the current
        // version string when the known version is not newer, and the newer version's string
        // otherwise; for example, running 2.1 with 2.3 known gives "2.3".
        if (_latestVersionChecker.LatestVersion is null)
        {
            latestVersion = null;
        }
        else
        {
            if (_latestVersionChecker.LatestVersion > SystemInfo.Current.ApplicationVersion)
            {
                latestVersion = _latestVersionChecker.LatestVersion.ToString();
            }
        }
        return new VersionInfo
        {
            CurrentVersion = currentVersion,
            LatestVersion = latestVersion,
            IsAdmin = _authorizationTokenAccessor.Token.GetAuthorizedOperations().Any(o => o == Operation.IsAdmin)
        };
    }
}

public class VersionInfo
{
    public string? CurrentVersion { get; set; }

    public string? LatestVersion { get; set; }

    public bool IsAdmin { get; set; }
}
