/*
 * Gets the search options for the current user and passes them back to the UI. The user id comes
 * from the user accessor, not from the request, whose contents are never read.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

public class GetTypesAndDevicesRequestHandler : IRequestHandler<GetTypesAndDevicesRequest, GetTypesAndDevicesResponse>
{
    private readonly IUserAccessor _userAccessor;
    private readonly SearchService _searchService;

    public GetTypesAndDevicesRequestHandler(
        IUserAccessor userAccessor,
        SearchService searchService)
    {
        _userAccessor = userAccessor;
        _searchService = searchService;
    }

    public async Task<GetTypesAndDevicesResponse> Handle(GetTypesAndDevicesRequest request, CancellationToken cancellationToken)
    {
        // The three values are unpacked from the tuple and handed to the response in the same
        // order, so the response's order must match the service's.
        var (devices, types, canDelete) = await _searchService
            .GetSearchOptionsAsync(_userAccessor.User.UserId, cancellationToken)
            .ConfigureAwait(false);

        return new GetTypesAndDevicesResponse(devices, types, canDelete);
    }
}
