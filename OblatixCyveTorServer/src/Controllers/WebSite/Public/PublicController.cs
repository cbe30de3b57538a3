/*
 * Returns the configured authentication type as plain text at ui-api/public/authenticationType.
 * The value is read once from a settings snapshot when the controller is constructed, not on each
 * request.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public
{
    [Route("ui-api/public")]
    public class PublicController : Controller
    {
        private readonly string _authenticationType;

        public PublicController(GlobalAppSettings globalAppSettings)
        {
            _authenticationType = globalAppSettings.GetSnapshot().AuthenticationType();
        }

        [HttpGet, Route("authenticationType")]
        public IActionResult AuthenticationType()
        {
            return Content(_authenticationType);
        }
    }
}
