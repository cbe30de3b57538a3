/*
 * Returns the named work-free days of one country over a span of years, as date strings for the
 * UI. The range and country go straight to the HTTP client. There is no try/catch here, so a
 * failing client call reaches the caller instead of becoming an error field.
 */
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Worktime.WorkFreeDays;

[UiRequest(UiRequestAccess.View)]
public record GetWorkFreeDaysForYearsRequest(string Country, int FromYear, int ToYear)
    : IRequest<GetWorkFreeDaysForYearsResponse>;

public record GetWorkFreeDaysForYearsResponse(WorkFreeDayStringModel[] WorkFreeDays);

public class GetWorkFreeDaysForYearsRequestHandler(
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    WorkFreeDaysHttpClient workFreeDaysHttpClient)
    : IRequestHandler<GetWorkFreeDaysForYearsRequest, GetWorkFreeDaysForYearsResponse>
{
    public async Task<GetWorkFreeDaysForYearsResponse> Handle(
        GetWorkFreeDaysForYearsRequest request,
        CancellationToken cancellationToken)
    {
        // This uses the same permission as the country list, not one specific to day lists.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ViewWorkFreeDaysCountries);

        var workFreeDays = await workFreeDaysHttpClient.GetWorkFreeDaysForYearsRange(
                request.FromYear,
                request.ToYear,
                request.Country,
                cancellationToken);

        // Every date is formatted with WorkFreeDaysService.WorkFreeDayDateFormat so the strings
        // match the other work-free day handlers.
        var workFreeDayModels = workFreeDays
            .Select(static x => new WorkFreeDayStringModel(
                x.Date.ToString(WorkFreeDaysService.WorkFreeDayDateFormat),
                x.Name))
            .ToArray();

        return new GetWorkFreeDaysForYearsResponse(workFreeDayModels);
    }
}
