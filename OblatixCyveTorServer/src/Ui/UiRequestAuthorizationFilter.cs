/*
 * Endpoint filter that authorizes each UI request by the access level declared on its request
 * type. It resolves the type from the route's requestName. It returns 404 when no type is found or
 * the type has no UiRequest attribute. For access levels other than None, it checks the current
 * authorization token against the operations that level maps to.
 */
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Ipc;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Ui;

public class UiRequestAuthorizationFilter : IEndpointFilter
{
    public async ValueTask<object?> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        if (context.HttpContext.GetRouteValue("requestName") is not string requestName)
        {
            return Results.NotFound();
        }

        var requestHandler = context.HttpContext.RequestServices.GetRequiredService<RemoteRequestHandler>();
        var requestType = requestHandler.GetRequestType(requestName);
        var customAttribute = requestType?.GetCustomAttribute<UiRequestAttribute>();

        if (requestType == null || customAttribute == null)
        {
            return Results.NotFound($"Request '{requestName}' not found");
        }

        if (customAttribute.Access != UiRequestAccess.None)
        {
            var requestAuthTokenProvider = context.HttpContext.RequestServices.GetRequiredService<IAuthorizationTokenAccessor>();

            // A missing token yields 401, while a token lacking any required operation yields 403.
            if (requestAuthTokenProvider.Token == AuthorizationToken.NotSet)
            {
                return Results.Unauthorized();
            }

            foreach (var requiredOperation in GetRequiredOperations(customAttribute.Access))
            {
                if (!requestAuthTokenProvider.Token.IsAuthorized(requiredOperation))
                {
                    return Results.Forbid();
                }
            }
        }

        return await next.Invoke(context); // ok
    }

    /// <summary>
    /// Maps access to operations: None needs nothing, Modify needs User_View and User_Edit, and any
    /// other level, such as View, needs User_View only.
    /// </summary>
    private static IEnumerable<Operation> GetRequiredOperations(UiRequestAccess requestAccess)
    {
        if (requestAccess == UiRequestAccess.None)
        {
            yield break;
        }

        yield return Operation.User_View;

        if (requestAccess == UiRequestAccess.Modify)
        {
            yield return Operation.User_Edit;
        }
    }
}
