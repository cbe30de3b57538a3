/*
 * Extension methods that classify an HTTP request. They find the API version it asks for: a vendor
 * media type in Content-Type first, then Accept, then the default of 3. They also decide whether
 * the request counts as an API, non-browser or JavaScript call. The supported version range is
 * held in static settable properties that a startup service may overwrite, so which versions are
 * valid depends on whether that has run.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Server.Mcp;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Controllers.Api;

public static class ApiHelper
{
    public const int DefaultApiVersion = 3;

    /// <summary>
    /// These defaults hold until startup overwrites them, and they are shared by all requests.
    /// </summary>
    public static int MinSupportedApiVersion { get; set; } = 2;
    public static int MaxSupportedApiVersion { get; set; } = 3;

    public static int? GetApiVersionFromContentType(this HttpRequest request)
    {
        var contentType = request.ContentType != null ? ParsedMediaType.Parse(request.ContentType) : null;
        // A missing Content-Type or a non-vendor media type gives null, so the caller falls back
        // to Accept.
        if (contentType?.IsVendorSubType != true)
        {
            return null;
        }

        return contentType.ApiVersion;
    }

    public static int? GetApiVersionFromAccept(this HttpRequest request)
    {
        // Each Accept header value may hold several comma-separated types. Only vendor subtypes
        // are kept, in header order.
        var acceptTypes = request.Headers[HeaderNames.Accept]
            .SelectMany(h => h.Split(','))
            .Select(ct => ct.Trim())
            .Select(ParsedMediaType.Parse)
            .Where(p => p.IsVendorSubType)
            .ToArray();

        // The first vendor type whose version is in range wins. If none is in range, the first
        // vendor type's version is returned anyway. For example, versions 1 and 5 with range 2–3
        // give 1. With no vendor type the result is null.
        return acceptTypes.FirstOrDefault(a => IsValidApiVersion(a.ApiVersion))?.ApiVersion ?? acceptTypes.FirstOrDefault()?.ApiVersion;
    }

    public static int GetApiVersionOrDefault(this HttpRequest request)
    {
        return request.GetApiVersionFromContentType() ?? request.GetApiVersionFromAccept() ?? DefaultApiVersion;
    }

    public static bool IsValidApiVersion(this int? apiVersion)
    {
        // A null version compares false on both sides, so it is never valid.
        return apiVersion >= MinSupportedApiVersion && apiVersion <= MaxSupportedApiVersion; 
    }

    public static bool IsApiRequest(this HttpRequest request)
    {
        if (McpHttpRequestExtensions.IsMcpRequest(request))
        {
            return false;
        }

        // A Bearer Authorization header marks an API call whatever the Accept header says.
        if (System.Net.Http.Headers.AuthenticationHeaderValue.TryParse(request.Headers[HeaderNames.Authorization], out var authHeader)
            && authHeader.Scheme.EqualsIgnoringCase("Bearer"))
        {
            return true;
        }

        // Only the first Accept header value is read, and parameters after ';' are dropped.
        var mediaTypes = (request.Headers[HeaderNames.Accept].FirstOrDefault() ?? string.Empty)
            .Split(',')
            .Select(ct => ct.Trim().Split(';')[0])
            .Where(ct => !string.IsNullOrEmpty(ct))
            .ToArray();

        return !mediaTypes.Select(at => at).Any(mt => string.Compare(mt, MediaTypes.TextHtml, StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(mt, "*/*", StringComparison.OrdinalIgnoreCase) == 0);
    }

    public static bool IsNonBrowserRequest(this HttpRequest request)
    {
        return request.IsApiRequest() || request.IsMcpRequest();
    }

    public static bool IsJavascriptRequest(this HttpRequest request)
    {
        return request.Headers["Request-Source"] == "javascript";
    }
}
