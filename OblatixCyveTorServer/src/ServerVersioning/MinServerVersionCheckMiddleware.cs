/*
 * Lets a client demand a minimum server version through the Min-Server-Version request header. A
 * missing or empty header, or a running version at least that high, passes the request on.
 * Otherwise the response gets status 412 and a short text body, and the next middleware is not
 * called.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.ServerVersioning
{
    public class MinServerVersionCheckMiddleware
    {
        private readonly RequestDelegate _next;

        public MinServerVersionCheckMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            string minServerVersionString = context.Request.Headers["Min-Server-Version"];

            // For example, a header of 2.5 against running version 3.0.1 passes, while against 2.4
            // it yields 412.
            if (string.IsNullOrEmpty(minServerVersionString) || SystemInfo.Current.ApplicationVersion >= new Version(minServerVersionString))
            {
                await _next(context);
            }
            else
            {
                context.Response.StatusCode = 412;
                await context.Response.WriteAsync("Precondition failed: Min-Server-Version");
            }
        }
    }
}
