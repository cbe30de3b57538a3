/*
 * Settles a pending leave deletion. The handler parses the request's timestamp and then asks the
 * leave service to either approve or deny the deletion of the leave with the given id. It reports
 * the result as a success flag, and a concurrency conflict in the database becomes false rather
 * than an exception.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using System;
using System.Data;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave.LeaveApproval
{
    /// <summary>
    /// Only logged-in users can send this request; the handler itself checks no role.
    /// </summary>
    [Oblatix.CyveTor.Shared.Ui.UiRequest(Oblatix.CyveTor.Shared.Ui.UiRequestAccess.View)]
    public record SetLeaveDeleteApprovalRequest : Oblatix.CyveTor.Shared.Mediator.IRequest<SetLeaveDeleteApprovalResponse>
    {
        /// <summary>
        /// The constructor only copies its arguments and validates nothing, so an unknown id or
        /// null notes reach the service unchanged.
        /// </summary>
        public SetLeaveDeleteApprovalRequest(int Id, bool IsDeleteApproved, string ApproverNotes, string Timestamp)
        {
            this.Id = Id;
            this.IsDeleteApproved = IsDeleteApproved;
            this.ApproverNotes = ApproverNotes;
            this.Timestamp = Timestamp;
        }

        public int Id { get; init; }

        public bool IsDeleteApproved { get; init; }

        public string ApproverNotes { get; init; }

        /// <summary>
        /// This is the text form of the value read by RandomSequence.Parse, and it is passed to the
        /// service whichever decision is made.
        /// </summary>
        public string Timestamp { get; init; }
    }

    public record SetLeaveDeleteApprovalResponse
    {
        public SetLeaveDeleteApprovalResponse(bool Success)
        {
            this.Success = Success;
        }

        public bool Success { get; init; }
    }

    public class SetLeaveDeleteApprovalRequestHandler : Oblatix.CyveTor.Shared.Mediator.IRequestHandler<SetLeaveDeleteApprovalRequest, SetLeaveDeleteApprovalResponse>
    {
        /// <summary>
        /// This is set once by the constructor and shared by both branches of Handle.
        /// </summary>
        private readonly LeaveService _leaveService;

        public SetLeaveDeleteApprovalRequestHandler(LeaveService leaveService)
        {
            _leaveService = leaveService;
        }

        public async Task<SetLeaveDeleteApprovalResponse> Handle(SetLeaveDeleteApprovalRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // The timestamp is parsed before either branch, so a malformed value fails both
                // approve and deny alike.
                var timeStamp = Oblatix.CyveTor.Shared.RandomSequence.Parse(request.Timestamp);
                // True approves the delete; false refuses it and records the approver's notes,
                // which approval never uses.
                if (request.IsDeleteApproved) {
                    await _leaveService.ApproveDeleteAsync(request.Id, timeStamp, cancellationToken);
                }
                else {
                    await _leaveService.DenyDeleteAsync(request.Id, request.ApproverNotes, timeStamp, cancellationToken);
                }
            }
            catch (DBConcurrencyException)
            {
                // A DBConcurrencyException from either service call maps to false, and any other
                // exception propagates to the caller.
                return new SetLeaveDeleteApprovalResponse(false);
            }
            // This is reached only after the chosen service call completes without throwing.
            return new SetLeaveDeleteApprovalResponse(true);
        }
    }
}
