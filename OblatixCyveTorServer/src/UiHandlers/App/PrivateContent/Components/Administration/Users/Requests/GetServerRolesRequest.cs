/*
 * Lists the server roles an administrator can assign, with translated display names and the
 * configured default role marked. Handle checks the ManageUsers grant, reads the default role ID
 * from a settings snapshot and loads a translation, then maps each role that has a DisplayOrder to
 * a model whose ID is sent as a string. The same DisplayOrder filter decides which role IDs user
 * creation accepts.
 */
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Users.Requests;

[UiRequest(UiRequestAccess.Modify)]
public record GetServerRolesRequest : IRequest<GetServerRolesResponse>;

public record GetServerRolesResponse(ServerRoleModel[] Roles);

public record ServerRoleModel(string RoleId, string Name, bool? IsDefault);

public class GetServerRolesRequestHandler : IRequestHandler<GetServerRolesRequest, GetServerRolesResponse>
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly TranslationCache _translationCache;

    public GetServerRolesRequestHandler(
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        GlobalAppSettings globalAppSettings,
        TranslationCache translationCache)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
        _translationCache = translationCache;
    }

    public async Task<GetServerRolesResponse> Handle(GetServerRolesRequest request, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageUsers);

        // Get default role ID from settings
        int defaultRoleId = _globalAppSettings.GetSnapshot().GetPermissionsDefaultServerRoleId();

        // The translation is loaded with CancellationToken.None, so cancelling the request does
        // not stop this lookup.
        var translation = await _translationCache.GetTranslationAsync(false, CancellationToken.None).ConfigureAwait(false);

        // Convert server roles to DTOs with display names
        var roles = ServerRole.All
            .Where(r => r.DisplayOrder.HasValue) // Exclude roles without display order
            .Select(r => new ServerRoleModel(
                r.ServerRoleId.ToString(),
                (r.ServerRoleId == defaultRoleId 
                    ? translation.Mapper.GetValueOrDefault("administration.permissions." + ServerRole.Get(r.ServerRoleId).TranslationKey) + " (default)"
                    : translation.Mapper.GetValueOrDefault("administration.permissions." + ServerRole.Get(r.ServerRoleId).TranslationKey)) ?? "",
                r.ServerRoleId == defaultRoleId ? true : null))
            .ToArray();

        // Names use the key "administration.permissions." plus the role's TranslationKey. For the
        // default role " (default)" is appended before the ?? check, so a missing translation
        // gives " (default)", while other roles without a translation get an empty name. IsDefault
        // is true for the default role and null, not false, for the rest.
        return new GetServerRolesResponse(roles);
    }
}
