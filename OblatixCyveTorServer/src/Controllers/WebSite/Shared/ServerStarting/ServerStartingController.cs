/*
 * Returns the startup services state, read from the accessor, wrapped in a response model.
 */
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Hosting;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.ServerStarting;

[Route("serverStarting")]
public class ServerStartingController : Controller
{
    private readonly StartupServicesStateAccessor _startupServicesStateAccessor;

    public ServerStartingController(StartupServicesStateAccessor startupServicesStateAccessor)
    {
        _startupServicesStateAccessor = startupServicesStateAccessor;
    }

    [Route("getState")]
    [HttpGet]
    public ServerStartingStateModel GetState()
    {
        // The state is read on each request rather than kept in the controller.
        return new ServerStartingStateModel((_startupServicesStateAccessor.State));
    }
}
