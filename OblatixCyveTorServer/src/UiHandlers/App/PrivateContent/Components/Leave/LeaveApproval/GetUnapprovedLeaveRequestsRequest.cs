/*
 * Declares the parameterless request, marked for view-level UI access, that is answered with the
 * unapproved leave list.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using System.Text.Json.Serialization;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave.LeaveApproval;

[UiRequest(UiRequestAccess.View)]
public record GetUnapprovedLeaveRequestsRequest()
    : IRequest<GetUnapprovedLeaveRequestsResponse>
{
}
