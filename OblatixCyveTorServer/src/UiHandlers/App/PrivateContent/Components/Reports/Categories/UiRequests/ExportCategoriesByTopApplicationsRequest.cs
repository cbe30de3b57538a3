/*
 * Mediator request that needs view access and asks for a file of top applications with their
 * categories, filtered like the categories report.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

[UiRequest(UiRequestAccess.View)]
public record ExportCategoriesByTopApplicationsRequest(
  DateOnly From,
  DateOnly To,
  string[] UserIds,
  int? TeamId,
  string DaysOfWeek,
  string HoursOfDay,
  int StartAt,
  string Filter,
  int[] CategoryIds,
  int ExportType) : IRequest<FileStreamResponse>;
