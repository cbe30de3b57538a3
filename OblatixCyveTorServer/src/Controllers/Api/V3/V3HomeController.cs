/*
 * Serves the API root for version 3, returning a home resource built only from the link URI
 * provider.
 */
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3
{
    [Route("api")]
    [Authorize]
    public class V3HomeController : Controller
    {
        private readonly IUris _uris;

        public V3HomeController(IUris uris)
        {
            _uris = uris;
        }

        [HttpGet]
        [ApiVersion(3)]
        public object Get()
        {
            return V3HomeResource.Create(_uris);
        }
    }
}
