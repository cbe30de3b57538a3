/*
 * Creates a team from an Active Directory group. It first checks the caller's permission, then
 * that the server runs on Windows with Windows sign-in. It finds the group by SID in the given
 * domain and turns its user members into server users through the user service. It saves a new
 * team named after the group, with those users as members.
 */
using System.DirectoryServices.AccountManagement;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Teams;

/// <summary>
/// A team of the members of an Active Directory group, with the group's name; it needs Windows
/// sign-in, so it runs on Windows only.
/// </summary>
public class CreateActiveDirectoryTeamRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings appSettings, IUserService userService,
    TeamDatabase teamDatabase) : IRequestHandler<CreateActiveDirectoryTeamRequest, Unit>
{
    public async Task<Unit> Handle(CreateActiveDirectoryTeamRequest request, CancellationToken cancellationToken)
    {
        // Checked before anything else, so a caller without the permission never reaches the
        // directory.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditServerSettings);

        // Both must hold: the check fails on any other operating system or sign-in type.
        if (!OperatingSystem.IsWindows() || appSettings.GetSnapshotForGlobalScope().AuthenticationType() != "Windows")
        {
            throw new OperationValidationException("Active Directory teams need Windows sign-in, which is not in use on this server.");
        }

        using var context = new PrincipalContext(ContextType.Domain, request.DomainName);
        // FindByIdentity gives null for an unknown SID, which is turned into a NotFoundException.
        using var group = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, request.GroupSid)
                          ?? throw new NotFoundException($"No group {request.GroupSid} in {request.DomainName}.");
        // GetMembers(true) also returns members of nested groups; OfType keeps only user accounts,
        // so groups and computers are dropped.
        var sources = group.GetMembers(true).OfType<UserPrincipal>()
            .Select(u => (IUserSource) new WindowsUser(u.Sid.ToString(), u.SamAccountName))
            .ToArray();
        var users = await userService.GetOrCreateUsersAsync(sources, cancellationToken).ConfigureAwait(false);

        var team = Team.CreateNew(group.Name, new TeamSource("ActiveDirectory"));
        // Each user becomes a member with null as the second value; a group without users gives a
        // team with no members.
        await teamDatabase.SaveAsync(team with { Members = users.Select(u => new TeamMember(u.UserId, null)).ToArray() }, cancellationToken).ConfigureAwait(false);
        return Unit.Value;
    }
}
