/*
 * Serves and replaces tag combination lists for API controllers. A read returns the current user's
 * combinations, or every combination when an admin asks for all. It sends an ETag built from the
 * service's hash, and a matching If-None-Match yields 304. A write flattens the posted resource
 * into a map from user arrays to combinations and is refused unless the source type is Manual. It
 * then saves and returns the saved document as the current user sees it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tags;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Controllers.Api;

public class TagCombinationListControllerHelper
{
    private readonly TagCombinationListService _tagCombinationListService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly IUris _uris;
    private readonly IUserAccessor _userAccessor;

    public TagCombinationListControllerHelper(
        TagCombinationListService tagCombinationListService,
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        IUris uris,
        IUserAccessor userAccessor)
    {
        _tagCombinationListService = tagCombinationListService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _uris = uris;
        _userAccessor = userAccessor;
    }

    public async Task<IActionResult> GetTagCombinationListAsync(bool? getAll, HttpContext httpContext, CancellationToken cancellationToken)
    {
        if (getAll == true)
        {
            // Only getAll=true needs admin rights; false or null falls back to the caller's own
            // combinations.
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.IsAdmin);
        }

        var (fullHash, tagCombinations) = getAll == true
            ? await _tagCombinationListService.GetAllTagCombinationsAsync(cancellationToken).ConfigureAwait(false)
            : await _tagCombinationListService.GetUserTagCombinationsAsync(_userAccessor.User.UserId, _userAccessor.User.Username, cancellationToken).ConfigureAwait(false);

        var eTag = CreateETag(fullHash);
        var ifNoneMatchHeaderValue = httpContext.Request.Headers[HeaderNames.IfNoneMatch];
        // The ETag is sent on both the 304 and the full response.
        httpContext.Response.Headers.Append(HeaderNames.ETag, eTag);
        // This is an exact string match against the quoted hash: hash abc gives "abc". A weak tag,
        // a list of tags or * do not match, so the full list is returned.
        if (ifNoneMatchHeaderValue == eTag)
        {
            return new StatusCodeResult(StatusCodes.Status304NotModified);
        }

        return new ObjectResult(V3TagCombinationListResource.Create(_uris, tagCombinations));
    }

    public async Task<IActionResult> SetTagCombinationListAsync(V3TagCombinationListResource tagCombinationList)
    {
        // Array keys are compared by reference, so two entries with equal user lists do not
        // collide.
        var combinationGrouped = new System.Collections.Generic.Dictionary<string[], string[]>();
        if (tagCombinationList == null)
        {
            return new ObjectResult("Invalid tag combination list.") { StatusCode = StatusCodes.Status400BadRequest };
        }

        // Global settings stored in the value with empty user collection
        if (tagCombinationList.TagCombinations != null)
        {
            combinationGrouped.Add(Array.Empty<string>(), tagCombinationList.TagCombinations);
        }

        if (tagCombinationList.UserTagCombinationLists != null)
        {
            foreach (var userLists in tagCombinationList.UserTagCombinationLists)
            {
                combinationGrouped.Add(userLists.Users, userLists.TagCombinations);
            }
        }

        // This check runs after the map is built, so a non-Manual source rejects even a
        // well-formed payload with 400.
        if (_tagCombinationListService.GetSourceSettings().SourceType != TagCombinationListSourceType.Manual)
        {
            return new ObjectResult("Tag combination source type is not set to 'Manual'. ") { StatusCode = StatusCodes.Status400BadRequest };
        }

        TagCombinationListDocument document;
        try
        {
            // The save uses CancellationToken.None, so it cannot be cancelled from here. Only
            // InvalidTagNameException becomes a 400; other exceptions propagate.
            document = await _tagCombinationListService.SaveAsync(combinationGrouped, CancellationToken.None);
        }
        catch (InvalidTagNameException ex)
        {
            return new ObjectResult("Cannot store tag combination list. " + ex.Message) { StatusCode = StatusCodes.Status400BadRequest };
        }

        // Reads back from the saved document to give the caller's view of what was stored. The
        // hash is discarded because this response sets no ETag.
        var (_, combinations) = await _tagCombinationListService.GetUserTagCombinationsAsync(document, _userAccessor.User.UserId, _userAccessor.User.Username, CancellationToken.None).ConfigureAwait(false);

        return new ObjectResult(V3TagCombinationListResource.Create(_uris, combinations));
    }

    private static string CreateETag(string hash)
    {
        // Wraps the hash in double quotes, the strong ETag form HTTP expects.
        return $"\"{hash}\"";
    }
}
