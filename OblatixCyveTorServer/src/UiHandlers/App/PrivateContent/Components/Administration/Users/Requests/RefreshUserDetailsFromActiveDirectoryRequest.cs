/*
 * Refreshes user details from Active Directory for one user or for all users, after checking that
 * the caller may manage users. Only users whose type equals Windows, ignoring case, are passed to
 * the user service. Users of other types are dropped without notice.
 */
using System.Linq;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;
using static Oblatix.CyveTor.Shared.Helpers.StringExtensions;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(UiRequestAccess.Modify)]
public record RefreshUserDetailsFromActiveDirectoryRequest(int? UserId) : IRequest<Unit>;

public class RefreshUserDetailsFromActiveDirectoryRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor, IUserDatabase userDatabase, IUserService userService) : IRequestHandler<RefreshUserDetailsFromActiveDirectoryRequest, Unit>
{
    public async Task<Unit> Handle(RefreshUserDetailsFromActiveDirectoryRequest request, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

        // A null UserId selects all users, while a value limits the lookup to that one ID. Either
        // branch gives a sequence that goes through the same Windows filter.
        var allUsers = request.UserId is null ? await userDatabase.GetAllUsersAsync(cancellationToken) : await userDatabase.GetUsersAsync(CancellationToken.None, request.UserId.Value);
        var windowsUsers = allUsers.Where(x => x.UserType.EqualsIgnoringCase("Windows"));
        await userService.UpdateUserDetailsFromActiveDirectoryAsync(windowsUsers, CancellationToken.None);
        return Unit.Value;
    }
}
