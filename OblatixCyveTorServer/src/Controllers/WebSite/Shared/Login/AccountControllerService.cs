using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login.Model;
using Oblatix.CyveTor.Server.PasswordPolicy;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;

/// <summary>
/// The server's own sign-in: allowed only when web.authentication.type is CyveTor; signing in
/// issues the cookie that carries the user key and cookie secret.
/// </summary>
public class AccountControllerService(GlobalAppSettings appSettings, IHttpContextAccessor httpContextAccessor, PasswordValidator passwordValidator)
{
    public const string CookieSecretClaim = "CyveTor.CookieSecret";

    public bool IsForbidden() => appSettings.GetSnapshot().AuthenticationType() != "CyveTor";

    public Task SignInAsync(bool rememberMe, string userKey, string displayName, string cookieSecret)
    {
        var identity = new ClaimsIdentity(
        [
            new Claim(ClaimTypes.NameIdentifier, userKey),
            new Claim(ClaimTypes.Name, displayName ?? userKey),
            new Claim(CookieSecretClaim, cookieSecret)
        ], ServerAuthenticationSchemes.Cookies);

        return httpContextAccessor.HttpContext!.SignInAsync(ServerAuthenticationSchemes.Cookies, new ClaimsPrincipal(identity),
            new AuthenticationProperties { IsPersistent = rememberMe });
    }

    /// <summary>
    /// The password must be confirmed (when a confirmation is sent) and meet the password policy.
    /// </summary>
    public bool ValidateSetPasswordModelAsync(SetPasswordModel setPasswordModel, string username)
    {
        return setPasswordModel?.Password != null
               && (setPasswordModel.ConfirmPassword == null || setPasswordModel.ConfirmPassword == setPasswordModel.Password)
               && passwordValidator.Validate(setPasswordModel.Password, [username]).Success;
    }
}
