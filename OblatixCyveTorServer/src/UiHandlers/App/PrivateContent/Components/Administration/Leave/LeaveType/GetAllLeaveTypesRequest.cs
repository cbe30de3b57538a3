/*
 * Declares a view-access UI request that asks for all leave types and expects a
 * GetAllLeaveTypesResponse in return.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiWebApiModel.LeaveApi;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

[UiRequest(UiRequestAccess.View)]
public record GetAllLeaveTypesRequest : IRequest<GetAllLeaveTypesResponse>;
