/*
 * Converts a plugin connection action into the shared UI model: text fields are copied, the type
 * is mapped by the extension method, and field errors become form error models.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections;

using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;
using System.Linq;

public record ConnectionActionModelFactory()
{
    public static ConnectionActionModel Create(ConnectionAction action)
    {
        string name = action.Name;
        string url = action.Url;
        ConnectionActionTypeModel? type = action.Type.ToConnectionActionTypeModel();
        string? warning = action.Warning;
        string? toastMessage = action.ToastMessage;
        // A null ErrorModels stays null here and does not become an empty array.
        ConnectionFormErrorModel[]? errorModels = action.ErrorModels?.Select(em => new ConnectionFormErrorModel(em.FieldId, em.Error)).ToArray();
        return new ConnectionActionModel(name, url, type, warning, toastMessage, errorModels);
    }
}
