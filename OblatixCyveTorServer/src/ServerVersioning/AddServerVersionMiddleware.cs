/*
 * ASP.NET Core middleware that stamps each response with the application name and version and,
 * when one is available, the environment id, then passes the request on. Both header values are
 * computed lazily and kept in fields. They are recomputed whenever SystemInfo.Current refers to a
 * different object than the one last seen. For API version 2 requests it also sets two server
 * version headers.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ServerVersioning
{
    public class AddServerVersionMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Conventional middleware is created once per pipeline, so these fields persist across
        /// requests.
        /// </summary>
        private SystemInfo _currentSystemInfo;
        private string _environmentId;
        private string _application;

        public AddServerVersionMiddleware(RequestDelegate next, GlobalAppSettings globalAppSettings)
        {
            _next = next;
            _globalAppSettings = globalAppSettings;
        }

        public async Task Invoke(HttpContext context, IWebRequest request)
        {
            // A reference comparison: a new SystemInfo.Current object clears both cached strings
            // so they are rebuilt below.
            if (_currentSystemInfo != SystemInfo.Current)
            {
                _currentSystemInfo = SystemInfo.Current;
                _environmentId = null;
                _application = null;
            }

            // If the settings lookup returns null, the field stays null and the lookup is tried
            // again on the next request, with no environment header sent meanwhile.
            if (_environmentId is null)
            {
                _environmentId = _globalAppSettings.GetSnapshot().GetEnvironmentEnvironmentId();
            }

            if (_application is null)
            {
                _application = $"{SystemInfo.Current.ApplicationName};{SystemInfo.Current.ApplicationVersion}";
            }

            // Append adds a value to any existing header of that name, whereas the indexer
            // assignments below replace it.
            context.Response.Headers.Append("CyveTor-Env-Application", _application);

            if (_environmentId is not null)
            {
                context.Response.Headers.Append("CyveTor-Env-EnvironmentId", _environmentId);
            }

            if (request.ApiVersion == 2)
            {
                context.Response.Headers["CyveTor-Server-Version"] = SystemInfo.Current.ApplicationVersionString;
                context.Response.Headers["Server-Version"] = SystemInfo.Current.ApplicationVersionString;
            }

            await _next(context);
        }
    }
}
