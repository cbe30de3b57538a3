/*
 * Stores a stopwatch state resource and a system environment in the shared client state container,
 * keyed by the current user's ID from the user accessor. The module registers it per lifetime
 * scope, so each scope gets its own helper over the injected container.
 */
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.Controllers.Api;

public class ClientStateControllerHelper
{
    private readonly ClientStateContainer _clientStateContainer;
    private readonly IUserAccessor _userAccessor;

    public ClientStateControllerHelper(
        ClientStateContainer clientStateContainer,
        IUserAccessor userAccessor)
    {
        _clientStateContainer = clientStateContainer;
        _userAccessor = userAccessor;
    }

    public void SetClientStateContainer(StopwatchStateResource stopwatchStateResource, SystemEnvironment environment)
    {
        _clientStateContainer.Set(_userAccessor.User.UserId, environment, stopwatchStateResource);
    }
}
