/*
 * Exposes the v2 tag combination list endpoints as thin wrappers over
 * TagCombinationListControllerHelper. GET forwards the optional getAll flag together with the
 * HttpContext. POST converts the v2 body into a V3TagCombinationListResource before handing it to
 * the helper.
 */
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Resources.V3;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.Api.V2;

[Route("api/tagCombinationList")]
[Authorize]
public class TagCombinationListController : Controller
{
    private readonly TagCombinationListControllerHelper _combinationListControllerHelper;
    private readonly IUris _uris;

    public TagCombinationListController(TagCombinationListControllerHelper combinationListControllerHelper, IUris uris)
    {
        _combinationListControllerHelper = combinationListControllerHelper;
        _uris = uris;
    }
        
    [HttpGet]
    [ApiVersion(2)]
    public async Task<IActionResult> Get(bool? getAll, CancellationToken cancellationToken)
    {
        // Because getAll is nullable, leaving out the query parameter passes null and leaves the
        // choice to the helper.
        return await _combinationListControllerHelper.GetTagCombinationListAsync(getAll, HttpContext, cancellationToken);
    }
        
    [HttpPost]
    [ApiVersion(2)]
    public async Task<IActionResult> Post([FromBody] TagCombinationListResource tagCombinationList)
    {
        // The conversion needs _uris, which is the only place this controller uses it.
        return await _combinationListControllerHelper.SetTagCombinationListAsync(V3TagCombinationListResource.CreateV3TagCombinationListResource(tagCombinationList, _uris));
    }
}
