/*
 * Gets the list of countries that work-free days can be looked up for, after checking that the
 * caller may view them. The handler calls the HTTP client once, converts each country to a model
 * and sorts the models by name. It always adds a separate model built from
 * WorkFreeDaysCountry.OtherCountry. If the client call throws, the error is logged and its message
 * is returned in ResponseError, with AllCountries left null.
 */
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Worktime.WorkFreeDays;

[UiRequest(UiRequestAccess.View)]
public record GetWorkFreeDaysCountriesRequest : IRequest<GetWorkFreeDaysCountriesResponse>;

public record GetWorkFreeDaysCountriesResponse(
    WorkFreeDaysCountryModel[] AllCountries,
    WorkFreeDaysCountryModel CustomCountry,
    string ResponseError);

public class GetWorkFreeDaysCountriesRequestHandler(
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    WorkFreeDaysHttpClient workFreeDaysHttpClient,
    ILogger<GetWorkFreeDaysCountriesRequestHandler> logger)
    : IRequestHandler<GetWorkFreeDaysCountriesRequest, GetWorkFreeDaysCountriesResponse>
{
    public async Task<GetWorkFreeDaysCountriesResponse> Handle(
        GetWorkFreeDaysCountriesRequest request,
        CancellationToken cancellationToken)
    {
        // This check runs outside the try block, so anything it raises reaches the caller and is
        // not turned into ResponseError.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ViewWorkFreeDaysCountries);

        WorkFreeDaysCountry[]? allCountries = null;
        string? responseError = null;
        try
        {
            allCountries = await workFreeDaysHttpClient.GetCountries(cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error contacting work free days service");
            responseError = e.Message;
        }

        // The null-conditional keeps the model array null when the fetch failed, instead of empty.
        // OrderBy uses the default comparer and is stable, so countries with equal names keep the
        // client's order.
        WorkFreeDaysCountryModel[]? workFreeDayModels = allCountries?.Select(WorkFreeDaysCountryModel.Create)
            .OrderBy(static c => c.Name)
            .ToArray();

        return new GetWorkFreeDaysCountriesResponse(
            workFreeDayModels,
            WorkFreeDaysCountryModel.Create(WorkFreeDaysCountry.OtherCountry),
            responseError);
    }
}
