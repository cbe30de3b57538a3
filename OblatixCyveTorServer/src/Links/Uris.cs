/*
 * Builds the API's absolute links by appending fixed paths under api to UrlHelper's absolute base.
 */
using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server.Links;

/// <summary>
/// Links on the address the current request came to.
/// </summary>
public class Uris(UrlHelper urlHelper) : IUris
{
    public string Home() => urlHelper.GetAbsoluteUrl("api");

    public string Timelines() => urlHelper.GetAbsoluteUrl("api/timelines");

    public string Environments() => urlHelper.GetAbsoluteUrl("api/environments");

    public string ClientSettings() => urlHelper.GetAbsoluteUrl("api/clientsettings");

    /// <summary>
    /// Paths keep their casing exactly as written, for example clientState next to clientsettings.
    /// </summary>
    public string ClientState() => urlHelper.GetAbsoluteUrl("api/clientState");

    public string TagCombinationList() => urlHelper.GetAbsoluteUrl("api/tagCombinationList");

    public string AvailableTagCombinationList() => urlHelper.GetAbsoluteUrl("api/availabletagcombinationlist");
}
