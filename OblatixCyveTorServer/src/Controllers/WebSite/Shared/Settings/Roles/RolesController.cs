/*
 * Exposes to the signed-in web client the operations its authorization token grants, as camel-case
 * name strings.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;


namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.Roles;

[Route("ui-api/roles")]
public class RolesController : Controller
{
    #region Constructors

	private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
	public RolesController(IAuthorizationTokenAccessor authorizationTokenAccessor)
	{
		_authorizationTokenAccessor = authorizationTokenAccessor;
	}

	#endregion

    #region Methods

    [HttpGet("getLoggedUserRoles")]
    [Authorize]
    public IEnumerable<string> GetLoggedUserRoles()
    {
        // Each authorized operation's name is passed through ToCamelCase. Token is dereferenced
        // with the null-forgiving operator on this [Authorize] action.
        return _authorizationTokenAccessor.Token!.GetAuthorizedOperations().Select(x => x.GetName().ToCamelCase())!;
    }

    #endregion
}
