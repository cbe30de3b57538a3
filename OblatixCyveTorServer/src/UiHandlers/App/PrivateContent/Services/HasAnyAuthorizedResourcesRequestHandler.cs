/*
 * Answers whether the caller's authorization token grants the requested operation on at least one
 * resource key. The operation name is parsed case-insensitively into the Operation enum.
 */
using System.ComponentModel.DataAnnotations;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;

public class HasAnyAuthorizedResourcesRequestHandler : IRequestHandler<HasAnyAuthorizedResourcesRequest, HasAnyAuthorizedResourcesResponse>
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public HasAnyAuthorizedResourcesRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    public Task<HasAnyAuthorizedResourcesResponse> Handle(HasAnyAuthorizedResourcesRequest request, CancellationToken cancellationToken)
    {
        // An unrecognized name, such as a misspelled operation, raises a ValidationException
        // instead of answering false.
        if (!Enum.TryParse<Operation>(request.Operation, ignoreCase: true, out var operation))
        {
            throw new ValidationException("Unknown operation: " + request.Operation);
        }

        // The answer is computed synchronously and wrapped in a completed task; a single resource
        // key is enough to make it true.
        return Task.FromResult(new HasAnyAuthorizedResourcesResponse(
            _authorizationTokenAccessor.Token.GetAuthorizedResourceKeys(operation).Any()));
    }
}
