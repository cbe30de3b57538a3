/*
 * Declares a mediator request, marked for modify access, whose handler returns
 * GetAdditionalWorkDaysResponse.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.WorkTime;

[UiRequest(UiRequestAccess.Modify)]
public record GetAdditionalWorkDaysRequest : IRequest<GetAdditionalWorkDaysResponse>;
