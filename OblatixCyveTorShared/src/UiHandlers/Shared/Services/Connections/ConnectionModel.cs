/*
 * A listed connection: its texts, type name, icon and the actions it offers.
 */
namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

public record ConnectionModel(string Name, string Description, string ConnectionType, ConnectionActionModel[] Actions, string IconName);
