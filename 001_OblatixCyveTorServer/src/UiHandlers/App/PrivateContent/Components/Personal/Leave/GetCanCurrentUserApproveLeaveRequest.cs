using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

/// <summary>
/// LeaveUserId is nullable, so the request can be sent without a user id.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetCanCurrentUserApproveLeaveRequest(int? LeaveUserId) : IRequest<GetCanCurrentUserApproveLeaveResponse>;
