/*
 * Middleware that works out the API version from the Content-Type and Accept headers and stores it
 * on the request-scoped IWebRequest. When either header names an invalid version it responds with
 * 415 and ends the pipeline.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Oblatix.CyveTor.Server.Controllers.Api;
using Oblatix.CyveTor.Server.Web;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class ContentFormatSelectorMiddleware
    {
        private readonly RequestDelegate _next;

        public ContentFormatSelectorMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context, IWebRequest request)
        {
	        int? apiVersionFromContext = context.Request.GetApiVersionFromContentType();

	        if(apiVersionFromContext.HasValue)
	        {
		        if(!apiVersionFromContext.IsValidApiVersion())
		        {
			        context.Response.StatusCode = 415;
			        await context.Response.WriteAsync("Unsupported content type: " + context.Request.ContentType);
			        return;
		        }

		        request.ApiVersion = apiVersionFromContext.Value;
	        }

	        // The version from Accept overrides the one from Content-Type. If Accept carries no
	        // version, ApiVersion becomes 3, even when Content-Type supplied a different one.
	        int? apiVersionFromAccept = context.Request.GetApiVersionFromAccept();

	        if(apiVersionFromAccept.HasValue)
	        {
		        if(!apiVersionFromAccept.IsValidApiVersion())
		        {
			        context.Response.StatusCode = 415;
			        await context.Response.WriteAsync($"Unsupported accept: {context.Request.Headers[HeaderNames.Accept]}");
			        return;
		        }

		        request.ApiVersion = apiVersionFromAccept.Value;
	        }
	        else
	        {
		        request.ApiVersion = 3;
	        }

	        await _next(context);
        }
    }
}
