namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A button of a connection or a form, or the answer to a form's post: its name, the address it
/// goes to, its kind and the form's field errors.
/// </summary>
public class ConnectionAction(string name, string? url = null, ConnectionActionType? actionType = null, ConnectionFormError[]? formErrors = null)
{
    public string Name { get; } = name;

    public string Url { get; } = url ?? "";

    public ConnectionActionType? Type { get; } = actionType;

    public string? Warning { get; init; }

    public string? ToastMessage { get; init; }

    public ConnectionFormError[]? ErrorModels { get; } = formErrors;
}
