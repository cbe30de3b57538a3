using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

/// <summary>
/// Asks the approver to delete an approved leave; Timestamp is the leave's as the caller read it.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record RequestDeleteLeaveRequest(int LeaveId, int ApproverId, string Timestamp) : IRequest<Unit>;
