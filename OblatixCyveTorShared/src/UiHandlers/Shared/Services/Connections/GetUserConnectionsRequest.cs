/*
 * A request without fields, marked for view access in the UI, that the mediator answers with an
 * array of connection models.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

/// <summary>
/// Lists the current user's connections.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetUserConnectionsRequest : IRequest<GetUserConnectionsResponse>;

public record GetUserConnectionsResponse(ConnectionModel[] Connections);
