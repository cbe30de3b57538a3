/*
 * A parameterless UI request with view access that is answered with a GetWorkFreeDaysResponse.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Worktime.WorkFreeDays;

[UiRequest(UiRequestAccess.View)]
public record GetWorkFreeDaysRequest : IRequest<GetWorkFreeDaysResponse>;
