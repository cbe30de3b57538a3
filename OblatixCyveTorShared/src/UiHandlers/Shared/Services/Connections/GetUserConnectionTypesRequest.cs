using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

/// <summary>
/// Lists the kinds of connection the current user can add.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetUserConnectionTypesRequest : IRequest<GetUserConnectionTypesResponse>;

public record GetUserConnectionTypesResponse(ConnectionTypeModel[] ConnectionTypes);
