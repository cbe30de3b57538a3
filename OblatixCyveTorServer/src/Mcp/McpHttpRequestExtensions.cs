/*
 * Tells whether a request targets /mcp or a subpath, ignoring case; "/mcpx" does not match.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.Mcp;

public static class McpHttpRequestExtensions
{
    public static bool IsMcpRequest(this HttpRequest request)
    {
        return request.Path.StartsWithSegments("/mcp", StringComparison.OrdinalIgnoreCase);
    }
}
