using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// Request for getting categories report.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetCategoriesReportRequest(
  DateOnly From,
  DateOnly To,
  string[] UserIds,
  int? TeamId,
  string DaysOfWeek,
  string HoursOfDay)
  : IRequest<GetCategoriesReportResponse>, ICategoriesRequest;
