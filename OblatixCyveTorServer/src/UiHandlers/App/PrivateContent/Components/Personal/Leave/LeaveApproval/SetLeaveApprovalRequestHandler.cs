/*
 * Applies an approve or deny decision to a leave through LeaveService, and reports false only when
 * a database concurrency conflict occurs.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using System.Data;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave.LeaveApproval;

public class SetLeaveApprovalRequestHandler(LeaveService leaveService) : IRequestHandler<SetLeaveApprovalRequest, SetLeaveApprovalResponse>
{
    public async Task<SetLeaveApprovalResponse> Handle(SetLeaveApprovalRequest request, CancellationToken cancellationToken)
    {
        try
        {
            request.Timestamp.MustNotBeNull();
            // A null timestamp is rejected before parsing, and the parsed value is passed to
            // whichever service call runs.
            var timestamp = RandomSequence.Parse(request.Timestamp);


            if (request.IsApproved)
            {
                await leaveService.ApproveAsync(request.Id, timestamp, cancellationToken);
            }
            else
            {
                // Approver notes are forwarded only on denial; approval ignores them.
                await leaveService.DenyAsync(request.Id, request.ApproverNotes, timestamp, cancellationToken);
            }
        }
        catch (DBConcurrencyException)
        {
            // Only concurrency conflicts become a false result; any other exception propagates to
            // the caller.
            return new(false);
        }

        return new(true);
    }
}
