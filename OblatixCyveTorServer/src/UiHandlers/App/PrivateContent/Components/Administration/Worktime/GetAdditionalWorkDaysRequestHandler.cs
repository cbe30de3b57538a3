/*
 * Returns the additional working days from the current settings snapshot, after checking that the
 * caller may manage working-time settings. The work is synchronous, so the result is wrapped in a
 * completed task.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.WorkTime;

public record GetAdditionalWorkDaysResponse(WorkDayWithNameModel[] AdditionalWorkDays);

/// <summary>
/// The extra working days (setting workFreeDays.additionalWorkDays), by date.
/// </summary>
public class GetAdditionalWorkDaysRequestHandler(GlobalAppSettings appSettings, IAuthorizationTokenAccessor authorizationTokenAccessor)
    : IRequestHandler<GetAdditionalWorkDaysRequest, GetAdditionalWorkDaysResponse>
{
    public Task<GetAdditionalWorkDaysResponse> Handle(GetAdditionalWorkDaysRequest request, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageWorkingTimeSettings);

        return Task.FromResult(new GetAdditionalWorkDaysResponse(
            appSettings.GetSnapshot().GetAdditionalWorkDays().Values.Select(d => WorkDayWithNameModel.Create(d)!).ToArray()));
    }
}
