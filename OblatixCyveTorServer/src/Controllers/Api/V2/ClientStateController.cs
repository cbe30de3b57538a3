/*
 * Accepts a client's PUT of its state and passes the stopwatch state, together with a
 * SystemEnvironment converted from the legacy client environment, to the shared helper.
 */
using System.Dynamic;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.SystemInformation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V2;

[Route("api/clientState")]
[Authorize]
public class ClientStateController : Controller
{
    private readonly ClientStateControllerHelper _clientStateControllerHelper;

    public ClientStateController(ClientStateControllerHelper clientStateControllerHelper)
    {
        _clientStateControllerHelper = clientStateControllerHelper;
    }
        
    [HttpPut]
    [ApiVersion(2)]
    public void Put([FromBody] ClientStateResource clientState)
    {
        // A null body is ignored, and the PUT still completes without error while storing nothing.
        if (clientState == null)
        {
            return;
        }

        _clientStateControllerHelper.SetClientStateContainer(clientState.StopwatchState, SystemEnvironment.CreateFromLegacy(clientState.ClientEnvironment));
    }
}
