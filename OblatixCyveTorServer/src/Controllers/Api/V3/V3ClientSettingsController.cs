/*
 * Returns the current user's client settings from a cache keyed by user id. If the request's
 * If-None-Match equals the cached entry's ETag, it answers 304. Otherwise it serializes the
 * settings resource with Newtonsoft.Json under custom settings.
 */
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared.Databases.Timelines;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Controllers.Api.V3
{
    [Route("api/clientsettings")]
    [Authorize]
    public class V3ClientSettingsController : Controller
    {
        private readonly IUris _uris;
        private readonly IClientSettingsCache _clientSettingsCache;
        private readonly IUserAccessor _userAccessor;

        public V3ClientSettingsController(IUris uris, IClientSettingsCache clientSettingsCache, IUserAccessor userAccessor)
        {
            _uris = uris;
            _clientSettingsCache = clientSettingsCache;
            _userAccessor = userAccessor;
        }

        [HttpGet]
        [ApiVersion(3)]
        public object Get()
        {
            var result = _clientSettingsCache.Get(_userAccessor.User.UserId);

            // The ETag is precomputed and stored with the cache entry. The comparison is exact
            // string equality against the header.
            if (HttpContext.Request.Headers[HeaderNames.IfNoneMatch] == result.Etag)
                return new StatusCodeResult(304);

            // With DateParseHandling.None, date-like strings stay as strings.
            // NullValueHandling.Include writes null properties instead of dropping them.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.None,
                NullValueHandling = NullValueHandling.Include,
                Converters = new[] { new EntityValuesConverter() }
            };
            return Json(V3ClientSettingsResource.Create(_uris, result.Content), jsonSerializerSettings);
        }
    }
}
