namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

/// <summary>
/// A button of a connection or a connection form: its name, the address it goes to or posts to,
/// and what the page does with it.
/// </summary>
public record ConnectionActionModel(string Name, string Url, ConnectionActionTypeModel? Type, string? Warning, string? ToastMessage, ConnectionFormErrorModel[]? ErrorModels);
