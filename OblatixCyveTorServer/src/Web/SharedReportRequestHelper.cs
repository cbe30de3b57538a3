/*
 * Classifies raw request paths by fixed, case-insensitive prefixes.
 */
namespace Oblatix.CyveTor.Server.Web;

public static class SharedReportRequestHelper
{
    /// <summary>
    /// "/SharedReport/abc" matches, but "/sharedreport" without the trailing slash does not; a null
    /// rawUrl throws.
    /// </summary>
    public static bool IsSharedReportUrl(string rawUrl)
    {
        return rawUrl.StartsWith("/sharedreport/", StringComparison.OrdinalIgnoreCase);
    }
    
    /// <summary>
    /// Only the start of the path is tested, so "/JS/app.js" matches while "/content/css/site.css"
    /// does not.
    /// </summary>
    public static bool IsStaticContent(string rawUrl) => rawUrl.StartsWith("/css/", StringComparison.OrdinalIgnoreCase) ||
                                                         rawUrl.StartsWith("/js/", StringComparison.OrdinalIgnoreCase);
}
