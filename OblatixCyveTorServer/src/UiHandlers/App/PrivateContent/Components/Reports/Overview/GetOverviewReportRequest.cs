using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Overview;

/// <summary>
/// The day (the client's today unless given) of the team's members or of the users, with their
/// week and month, for those whose reports the current user may see.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetOverviewReportRequest(DateOnly? DayDate, int? TeamId, string[]? UserIds) : IRequest<GetOverviewReportResponse>;

public record GetOverviewReportResponse(OverviewUserModel[] Users);
