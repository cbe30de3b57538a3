namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;

/// <summary>
/// What a favourite link leads to: a page of the web UI or a report.
/// </summary>
public enum FavoriteLinkType
{
    Page,
    Report
}
