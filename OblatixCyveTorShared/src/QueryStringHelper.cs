using System.Net;

namespace Oblatix.CyveTor.Shared;

public static class QueryStringHelper
{
    /// <summary>
    /// A query string value with its %-escapes and "+" (a space) decoded.
    /// </summary>
    public static string UrlDecode(string value) => WebUtility.UrlDecode(value);
}
