/*
 * Declares a view-level UI request and its response for productivity by top applications. The
 * request carries a date range, user and team selection, day and hour strings, StartAt, filter
 * text and productivity types. The response wraps the resulting item models.
 */
using System;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests
{
    [UiRequest(UiRequestAccess.View)]
    public record GetProductivityByTopApplicationsRequest(DateOnly From, DateOnly To, string[] UserIds, int? TeamId, string DaysOfWeek, string HoursOfDay, int StartAt, string Filter,
            ProductivityTypeModel[] ProductivityTypes)
        : IRequest<GetProductivityByTopApplicationsResponse>;

    public record GetProductivityByTopApplicationsResponse(ProductivityByTopApplicationsModel[] Items);
}
