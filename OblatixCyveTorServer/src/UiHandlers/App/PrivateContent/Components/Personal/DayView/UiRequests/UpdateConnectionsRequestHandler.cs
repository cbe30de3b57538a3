/*
 * Handles UpdateConnectionsRequest by asking the tag source service to update, passing on the
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests
{
    public class UpdateConnectionsRequestHandler(TagSourceService tagSourceService)
        : IRequestHandler<UpdateConnectionsRequest, Unit>
    {
        public async Task<Unit> Handle(UpdateConnectionsRequest request, CancellationToken cancellationToken)
        {
            // The request carries no data used here; Unit.Value is returned only once the update
            // has finished.
            await tagSourceService.UpdateAsync(cancellationToken);
            return Unit.Value;
        }
    }
}
