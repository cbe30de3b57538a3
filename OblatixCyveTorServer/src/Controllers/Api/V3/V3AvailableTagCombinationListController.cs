/*
 * Serves the list of available tag combinations, first refreshing the tag sources when the caller
 * asks with refresh=true. The combinations are read into an array, turned into JSON and hashed,
 * and that hash becomes a quoted ETag on the response. A request whose If-None-Match header equals
 * it gets 304. Any other request gets the V3 resource built with the link URIs.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3
{
    [Authorize]
    [Route("api/availabletagcombinationlist")]
    public class V3AvailableTagCombinationListController : Controller
    {
        private readonly TagSourceService _tagSourceService;
        private readonly IUris _uris;

        public V3AvailableTagCombinationListController(TagSourceService tagSourceService, IUris uris)
        {
            _tagSourceService = tagSourceService;
            _uris = uris;
        }

        [HttpGet]
        [ApiVersion(3)]
        public async Task<ActionResult<V3AvailableTagCombinationListResource>> Get(bool refresh, CancellationToken cancellationToken)
        {
            // The refresh runs before the read, so the ETag hashes the updated data rather than
            // the data from before the refresh.
            if (refresh)
                await _tagSourceService.UpdateAsync(cancellationToken);
            var tagCombinations = (await _tagSourceService.GetTagCombinationsAsync(cancellationToken).ToArrayAsync(cancellationToken))
                .ToArray();
            // The tag depends only on the serialized content. Two identical lists therefore
            // produce the same ETag on every request, and any change to the list produces a new
            // one.
            var eTag = $"\"{HashHelper.GetHashAsBase64String(tagCombinations.ToJson())}\"";
            HttpContext.Response.Headers.Append(HeaderNames.ETag, eTag);
            // This is exact string equality against the raw header. A weak "W/" tag or a list of
            // several tags never matches, and that client gets the full body.
            if (HttpContext.Request.Headers[HeaderNames.IfNoneMatch] == eTag)
                return new StatusCodeResult(304);
            return V3AvailableTagCombinationListResource.Create(tagCombinations, _uris, false);
        }
    }
}
