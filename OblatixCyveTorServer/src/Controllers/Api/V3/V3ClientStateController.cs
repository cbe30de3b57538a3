/*
 * Accepts a posted client state. It passes the stopwatch state from that state, along with the
 * client environment taken from the current HTTP context, to the helper that stores them.
 */
using Oblatix.CyveTor.Server.ClientEnvironmentHandling;
using Oblatix.CyveTor.Server.Resources.V3;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3
{
    [Route("api/clientState")]
    [Authorize]
    public class V3ClientStateController : Controller
    {
        private readonly ClientStateControllerHelper _clientStateControllerHelper;

        public V3ClientStateController(ClientStateControllerHelper clientStateControllerHelper)
        {
            _clientStateControllerHelper = clientStateControllerHelper;
        }

        [HttpPost]
        [ApiVersion(3)]
        public void Post([FromBody] V3ClientStateResource clientState)
        {
            _clientStateControllerHelper.SetClientStateContainer(clientState.StopwatchState, HttpContext.GetClientEnvironment());
        }
    }
}
