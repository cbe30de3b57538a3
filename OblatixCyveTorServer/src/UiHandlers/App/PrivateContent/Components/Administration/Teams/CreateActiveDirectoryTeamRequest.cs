using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Teams;

/// <summary>Request to create Active Directory team.</summary>
/// <param name="DomainName">The Active Directory domain name.</param>
/// <param name="GroupSid">The Active Directory group SID.</param>
[UiRequest]
public record CreateActiveDirectoryTeamRequest(string DomainName, string GroupSid) : IRequest<Unit>;
