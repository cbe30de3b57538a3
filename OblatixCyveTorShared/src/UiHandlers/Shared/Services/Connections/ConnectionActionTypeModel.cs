/*
 * What a page does when a connection button is used.
 */
namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

public enum ConnectionActionTypeModel
{
    Redirect,
    RedirectNewTab,
    Get,
    Post,
    Refresh
}
