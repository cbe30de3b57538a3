using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Runs a signed-in request as its user: the user's context (user, rights, settings scopes) is
/// open for the rest of the pipeline. A sign-in that matches no active account (an unknown user,
/// a locked one, or a cookie whose secret was replaced) makes the request anonymous.
/// </summary>
public class UserContextMiddleware(RequestDelegate next)
{
    public async Task Invoke(HttpContext context, UserCache userCache, UserContextFactory userContextFactory, IUserContextScopeFactory userContextScopeFactory)
    {
        if (context.User.Identity?.IsAuthenticated != true)
        {
            await next(context);
            return;
        }

        var user = FindUser(context.User, userCache);

        if (user == null)
        {
            context.User = new ClaimsPrincipal(new ClaimsIdentity());
            await next(context);
            return;
        }

        var userContext = await userContextFactory.CreateAsync(user, context.RequestAborted).ConfigureAwait(false);

        using (userContextScopeFactory.Create(userContext))
        {
            await next(context);
        }
    }

    private static ServerUser? FindUser(ClaimsPrincipal principal, UserCache userCache)
    {
        if (principal.Identity!.AuthenticationType == ServerAuthenticationSchemes.Cookies)
        {
            var userKey = principal.FindFirstValue(ClaimTypes.NameIdentifier);
            var cookieSecret = principal.FindFirstValue(AccountControllerService.CookieSecretClaim);

            return userCache.Users.SingleOrDefault(u => u.UserType == CyveTorUser.Type && u.UserKey == userKey && u.LockSecret == null
                                                        && EncryptionHelper.Decrypt(u.CookieSecret) == cookieSecret);
        }

        // Windows sign-in: the account is identified by its SID.
        var securityId = principal.FindFirstValue(ClaimTypes.PrimarySid);
        return userCache.Users.SingleOrDefault(u => u.UserType == "Windows" && u.UserKey == securityId);
    }
}
