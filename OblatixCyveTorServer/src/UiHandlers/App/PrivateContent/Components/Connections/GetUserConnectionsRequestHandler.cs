/*
 * Returns the caller's connections as reported by the registry's GetMyConnections. Each one is
 * mapped to a model with name, description, connection type, converted actions and icon name.
 */
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections
{
    public class GetUserConnectionsRequestHandler : IRequestHandler<GetUserConnectionsRequest, GetUserConnectionsResponse>
    {
        private readonly ConnectionRegistry _connectionRegistry;

        public GetUserConnectionsRequestHandler(ConnectionRegistry connectionRegistry)
        {
            _connectionRegistry = connectionRegistry;
        }

        public async Task<GetUserConnectionsResponse> Handle(GetUserConnectionsRequest request, CancellationToken cancellationToken)
        {
            var connections = await _connectionRegistry.GetMyConnections().ConfigureAwait(continueOnCapturedContext: false);
            // Every entry in a connection's Actions goes through
            // ConnectionActionModelFactory.Create, passed as a method group, and is collected into
            // an array. A connection with no actions gets an empty array.
            return new GetUserConnectionsResponse(connections.Select(c=>new ConnectionModel(c.Name, c.Description, c.ConnectionType, c.Actions.Select(ConnectionActionModelFactory.Create).ToArray(), c.IconName)).ToArray());
        }
    }
}
