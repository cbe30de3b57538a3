/*
 * Middleware that holds requests back until the startup services report Started. Until then it
 * serves an embedded starting page, and it gives a plain-text state to clients that poll for it.
 */
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Shared;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class ServerStartingMiddleware
    {
        private readonly RequestDelegate _next;

        public ServerStartingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// A "CyveTor-Refresh: true" header always gets the plain state text, even after startup,
        /// so the starting page can poll it.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, StartupServicesStateAccessor startupServicesStateAccessor)
        {
            if (context.Request.Headers["CyveTor-Refresh"] == "true")
            {
                context.Response.ContentType = "text/plain";

                await context.Response.WriteAsync(startupServicesStateAccessor.State.ToString());
                return;
            }

            if(startupServicesStateAccessor.State == StartupServicesState.Started)
            {
                await _next(context);
                return;
            }

            // Before startup finishes, every other request gets the embedded serverstarting.html
            // page with the default status code, and later middleware does not run.
            context.Response.ContentType = "text/html";
            await context.Response.WriteAsync(ResourceHelper.GetStringResourceByFullName("Oblatix.CyveTor.Server.Hosting.serverstarting.html"));
        }
    }
}
