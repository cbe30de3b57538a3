/*
 * Answers the UI request for configured connections by reading them from the connection registry
 * and turning each one into a ConnectionModel, with its actions built by
 * ConnectionActionModelFactory.Create.
 */
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections;

public class GetConnectionConfigurationsRequestHandler(ConnectionRegistry connectionRegistry) : IRequestHandler<GetConnectionConfigurationsRequest, GetConnectionConfigurationsResponse>
{
    public async Task<GetConnectionConfigurationsResponse> Handle(GetConnectionConfigurationsRequest request, CancellationToken cancellationToken)
    {
        var connections = await connectionRegistry.GetConnectionsConfiguration().ConfigureAwait(false);
        // Both projections end in ToArray, so the response holds fixed arrays rather than deferred
        // queries.
        return new GetConnectionConfigurationsResponse(connections.Select(c => new ConnectionModel(c.Name, c.Description, c.ConnectionType, c.Actions.Select(ConnectionActionModelFactory.Create).ToArray(), c.IconName)).ToArray());
    }
}
