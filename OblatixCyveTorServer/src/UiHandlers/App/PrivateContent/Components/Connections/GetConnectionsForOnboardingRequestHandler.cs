/*
 * Serves the connections offered during onboarding. It asks the connection registry for them and
 * maps each one into an onboarding model. The model carries id, title, description, a disabled
 * flag, an optional action and an icon name.
 */
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections
{
    public class GetConnectionsForOnboardingRequestHandler : IRequestHandler<GetConnectionsForOnboardingRequest, GetConnectionsForOnboardingResponse>
    {
        private readonly ConnectionRegistry _connectionRegistry;

        public GetConnectionsForOnboardingRequestHandler(ConnectionRegistry connectionRegistry)
        {
            _connectionRegistry = connectionRegistry;
        }
        public async Task<GetConnectionsForOnboardingResponse> Handle(GetConnectionsForOnboardingRequest request, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the rest of the method continue without returning to the
            // captured synchronization context.
            var connections = await _connectionRegistry.GetConnectionsForOnboarding().ConfigureAwait(continueOnCapturedContext: false);
            return new GetConnectionsForOnboardingResponse(connections.Select(oc =>
            {
                // An onboarding connection may have no action. In that case the model's action is
                // null, and ConnectionActionModelFactory is not called.
                return new OnboardingConnectionModel(
                    oc.Id,
                    oc.Title,
                    oc.Description,
                    oc.IsActionDisabled,
                    oc.Action == null ? null : ConnectionActionModelFactory.Create(oc.Action),
                    oc.IconName
                    );
            }).ToArray());
        }
    }
}
