/*
 * Maps the plugin's nullable connection action type onto the shared UI enum member with the same
 * name. A null input, or any value outside the five listed members, yields null, so callers must
 * cope with a missing type.
 */
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections;

public static class ConnectionActionTypeModelExtensions
{
    public static ConnectionActionTypeModel? ToConnectionActionTypeModel(this Plugins.Connections.ConnectionActionType? type)
    {
        // A member added to the plugin enum without its own case here falls to the discard and
        // maps to null.
        return type switch
        {
            Plugins.Connections.ConnectionActionType.Redirect   => ConnectionActionTypeModel.Redirect,
            Plugins.Connections.ConnectionActionType.RedirectNewTab => ConnectionActionTypeModel.RedirectNewTab,
            Plugins.Connections.ConnectionActionType.Get        => ConnectionActionTypeModel.Get,
            Plugins.Connections.ConnectionActionType.Post       => ConnectionActionTypeModel.Post,
            Plugins.Connections.ConnectionActionType.Refresh    => ConnectionActionTypeModel.Refresh,
            _                                   => null
        };
    }
}
