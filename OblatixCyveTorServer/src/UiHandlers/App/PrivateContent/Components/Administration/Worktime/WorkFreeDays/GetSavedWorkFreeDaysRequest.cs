/*
 * Declares the View-access mediator request for the saved work-free days. Its response is an array
 * of day models whose dates are carried as strings.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Worktime.WorkFreeDays
{
    using Shared = global::Oblatix.CyveTor.Shared;

    [UiRequest(Shared.Ui.UiRequestAccess.View)]
    public record GetSavedWorkFreeDaysRequest : IRequest<GetSavedWorkFreeDaysResponse>;

    public record GetSavedWorkFreeDaysResponse(WorkFreeDayStringModel[] WorkFreeDays);
}
