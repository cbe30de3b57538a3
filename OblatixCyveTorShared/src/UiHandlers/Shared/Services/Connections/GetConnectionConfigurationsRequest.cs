using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

/// <summary>
/// Lists the connections the plug-ins offer to configure (administration).
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetConnectionConfigurationsRequest : IRequest<GetConnectionConfigurationsResponse>;

public record GetConnectionConfigurationsResponse(ConnectionModel[] Connections);
