/*
 * Authenticates UI requests before their endpoint runs, so the later authorization filter has a
 * user to check. When routing has produced a requestName under /ui-api/requests, it looks up the
 * request type. If the type's UiRequest attribute asks for any access, it runs authentication for
 * the default authorization policy against the context. The outcome is not inspected here, and the
 * request is passed to the next middleware either way.
 */
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Ui;

public class UiRequestAuthenticationMiddleware
{
    private readonly RequestDelegate _next;

    public UiRequestAuthenticationMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context)
    {
        // Route values exist only if routing ran before this middleware, so it must be registered
        // after routing. Otherwise requestName stays null and the request is only forwarded.
        string? requestName = context.GetRouteValue("requestName") as string;

        if (requestName != null)
        {
            if (context.Request.Path.StartsWithSegments("/ui-api/requests"))
            {
                await AuthenticateUiRequestAsync(context, requestName);
            }
        }

        await _next.Invoke(context);
    }

    private static async Task AuthenticateUiRequestAsync(HttpContext context, string requestName)
    {
        var requestTypeCache = context.RequestServices.GetRequiredService<RequestTypeCache>();

        var requestType = requestTypeCache.GetType(requestName);
        var customAttribute = requestType?.GetCustomAttribute<UiRequestAttribute>();

        // Unknown names, types without the attribute and types with Access None skip
        // authentication.
        if (customAttribute != null && customAttribute.Access != UiRequestAccess.None)
        {
            // Authenticate the UI request using the default ASP.NET authentication settings, if required
            // Adapted from https://github.com/dotnet/aspnetcore/blob/main/src/Security/Authorization/Policy/src/AuthorizationMiddlewareResultHandler.cs

            var policyProvider = context.RequestServices.GetRequiredService<IAuthorizationPolicyProvider>();
            var defaultPolicy = await policyProvider.GetDefaultPolicyAsync();
            var policyEvaluator = context.RequestServices.GetRequiredService<IPolicyEvaluator>();

            await policyEvaluator.AuthenticateAsync(defaultPolicy!, context);
        }
    }
}
