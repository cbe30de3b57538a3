/*
 * Serves the v2 API root, where an authorized GET returns a HomeResource built from the injected
 * IUris.
 */
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V2;

[Route("api")]
[Authorize]
public class ApiController : Controller
{
    private readonly IUris _uris;
        
    public ApiController(IUris uris)
    {
        _uris = uris;
    }
        
    [HttpGet]
    [ApiVersion(2)]
    public object Get()
    {
        return HomeResource.Create(_uris);
    }   
}
