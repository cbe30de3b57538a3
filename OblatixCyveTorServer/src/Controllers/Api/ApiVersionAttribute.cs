/*
 * Action selector attribute that lets an MVC action match only when the request's resolved API
 * version equals the version given to the attribute.
 */
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Routing;

namespace Oblatix.CyveTor.Server.Controllers.Api;

public class ApiVersionAttribute : ActionMethodSelectorAttribute
{
    public int ApiVersion { get; }

    public ApiVersionAttribute(int apiVersion)
    {
        ApiVersion = apiVersion;
    }

    public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
    {
        // The version is resolved without checking the supported range, so an unsupported
        // requested version can still match an action.
        return ApiVersion == ApiHelper.GetApiVersionOrDefault(routeContext.HttpContext.Request);
    }
}
