/*
 * Fetches one country's work-free days for a single year and returns them as date strings.
 * Failures are reported in the response rather than thrown. The year is passed to the range method
 * as both bounds. Any exception from the client is logged and its message goes into ResponseError.
 */
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Worktime.WorkFreeDays;

[UiRequest(UiRequestAccess.View)]
public record GetWorkFreeDaysFromApiRequest(string Country, int Year) : IRequest<GetWorkFreeDaysFromApiResponse>;

public record GetWorkFreeDaysFromApiResponse(WorkFreeDayStringModel[] WorkFreeDays, string ResponseError);

public class GetWorkFreeDaysFromApiRequestHandler(
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    WorkFreeDaysHttpClient workFreeDaysHttpClient,
    ILogger<GetWorkFreeDaysFromApiRequestHandler> logger)
    : IRequestHandler<GetWorkFreeDaysFromApiRequest, GetWorkFreeDaysFromApiResponse>
{
    public async Task<GetWorkFreeDaysFromApiResponse> Handle(
        GetWorkFreeDaysFromApiRequest request,
        CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ViewWorkFreeDaysCountries);

        WorkDayWithName[]? workFreeDaysForYear = null;
        string? responseError = null;
        try
        {
            // Passing the same Year twice narrows the range to that year, so a request for 2024
            // asks for 2024 through 2024.
            workFreeDaysForYear = await workFreeDaysHttpClient.GetWorkFreeDaysForYearsRange(
                    request.Year,
                    request.Year,
                    request.Country,
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error contacting work free days service");
            responseError = e.Message;
        }

        // When the fetch failed, workFreeDaysForYear is still null, so WorkFreeDays is null
        // alongside the error message. It is not an empty array.
        WorkFreeDayStringModel[]? workFreeDayModels = workFreeDaysForYear?.Select(static x =>
                new WorkFreeDayStringModel(
                    x.Date.ToString(WorkFreeDaysService.WorkFreeDayDateFormat),
                    x.Name))
            .ToArray();

        return new GetWorkFreeDaysFromApiResponse(workFreeDayModels, responseError);
    }
}
