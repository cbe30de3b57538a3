/*
 * Deletes a user by ID for the administration screen, first removing every leave record of that
 * user and then the user itself.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(UiRequestAccess.Modify)]
public record DeleteUserRequest(int UserId) : IRequest<Unit>;

public class DeleteUserRequestHandler : IRequestHandler<DeleteUserRequest, Unit>
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IUserService _userService;
    private readonly LeaveService _leaveService;

    public DeleteUserRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserService userService, LeaveService leaveService)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _userService = userService;
        _leaveService = leaveService;
    }


    public async Task<Unit> Handle(DeleteUserRequest request, CancellationToken cancellationToken)
    {

        // When user editing is switched off the request returns Unit without deleting or throwing,
        // unlike user creation, which throws in this case.
        if (!_userService.CanEditUsers)
        {
            return Unit.Value;
        }
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

        // Leave records are removed first; if this call throws, the user itself is not deleted.
        await _leaveService.DeleteAllForUserAsync(request.UserId, cancellationToken).ConfigureAwait(false);
        await _userService.DeleteAsync(request.UserId, cancellationToken).ConfigureAwait(false);

        return Unit.Value;
    }
}
