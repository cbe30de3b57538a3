using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

/// <summary>
/// Lists the connections offered when the user starts.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetConnectionsForOnboardingRequest : IRequest<GetConnectionsForOnboardingResponse>;

public record GetConnectionsForOnboardingResponse(OnboardingConnectionModel[] Connections);
