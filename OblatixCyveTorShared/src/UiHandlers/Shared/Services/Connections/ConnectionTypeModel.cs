/*
 * A kind of connection, described with its icon and a single action.
 */
namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

public record ConnectionTypeModel(string Name, string Description, ConnectionActionModel Action, string IconName);
