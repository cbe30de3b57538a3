/*
 * Lists the connection types by asking the connection registry. Each non-null type is mapped into
 * a model with name, description, converted action and icon name.
 */
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections
{
    public class GetUserConnectionTypesRequestHandler : IRequestHandler<GetUserConnectionTypesRequest, GetUserConnectionTypesResponse>
    {
        private readonly ConnectionRegistry _connectionRegistry;

        public GetUserConnectionTypesRequestHandler(ConnectionRegistry connectionRegistry)
        {
            _connectionRegistry = connectionRegistry;
        }

        public async Task<GetUserConnectionTypesResponse> Handle(GetUserConnectionTypesRequest request, CancellationToken cancellationToken)
        {
            var connectionTypes = await _connectionRegistry.GetConnectionTypes().ConfigureAwait(continueOnCapturedContext: false);
            // WhereNotNull drops null entries. For example, a registry result of four types with
            // one null yields three models.
            return new GetUserConnectionTypesResponse(connectionTypes.WhereNotNull().Select(c =>
            {
                // Each type's action is converted by ConnectionActionModelFactory.Create.
                return new ConnectionTypeModel(c.Name, c.Description, ConnectionActionModelFactory.Create(c.Action), c.IconName);
            }).ToArray());
        }
    }
}
