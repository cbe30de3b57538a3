/*
 * Request and response records for recording an approve-or-deny decision on a leave by Id, with
 * notes and a timestamp string, answered by a success flag.
 */
using System.Xml.Serialization;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave.LeaveApproval
{
    [global::Oblatix.CyveTor.Shared.Ui.UiRequestAttribute((global::Oblatix.CyveTor.Shared.Ui.UiRequestAccess.View))]
    public record SetLeaveApprovalRequest(int Id, bool IsApproved, string ApproverNotes, string Timestamp) : global::Oblatix.CyveTor.Shared.Mediator.IRequest<SetLeaveApprovalResponse>
    {
    }
    public record SetLeaveApprovalResponse(bool Success)  
    {
    }
}
