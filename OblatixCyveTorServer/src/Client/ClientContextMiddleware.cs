/*
 * Reads the Client-Time request header and, when it parses, wraps the rest of the pipeline in a
 * client context scope carrying that time.
 */
using System.Globalization;
using Oblatix.CyveTor.Shared.Client;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Client;

public class ClientContextMiddleware
{
    private readonly RequestDelegate _next;
    private readonly ILogger<ClientContextMiddleware> _logger;

    public ClientContextMiddleware(RequestDelegate next, ILogger<ClientContextMiddleware> logger)
    {
        _next = next;
        _logger = logger;
    }

    public async Task Invoke(HttpContext context,
        IClientContextScopeFactory clientContextScopeFactory)
    {
        var headerValue = (string?) context.Request.Headers["Client-Time"];

        IDisposable? clientContextScope;

        if (DateTimeOffset.TryParseExact(headerValue, "o", CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind, out var clientDateTime))
        {
            clientContextScope = clientContextScopeFactory.Create(new ClientContext(clientDateTime));
        }
        else
        {
            // Only a header that is present but malformed is logged; a missing header is silent.
            if (headerValue != null)
            {
                _logger.LogWarning("Could not parse Client-Time header: " + headerValue);
            }
            clientContextScope = null;
        }

        // A using block accepts null, so requests without a valid time still run, just without a
        // scope.
        using (clientContextScope)
        {
            await _next(context);
        }
    }
}
