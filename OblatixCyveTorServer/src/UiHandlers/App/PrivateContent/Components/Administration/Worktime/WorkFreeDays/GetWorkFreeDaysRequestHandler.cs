/*
 * Reads the stored work-free-day settings and returns them in string form for the administration
 * view. After checking that the caller may manage working-time settings, the handler takes one
 * settings snapshot and reads from it the days, the country code and name, and the years set for
 * manual entry. A missing country code maps to the OtherCountry placeholder. That placeholder is
 * also returned separately as CustomCountry on every call.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Worktime.WorkFreeDays;

/// <summary>
/// CustomCountry is always the OtherCountry placeholder, whatever country is selected.
/// </summary>
public record GetWorkFreeDaysResponse(WorkFreeDaysCountryModel SelectedCountry, WorkFreeDayStringModel[] WorkFreeDays, int[] ManualEntryYears, WorkFreeDaysCountryModel CustomCountry);

public record WorkFreeDaysCountryModel(string Name, string CountryCode)
{
    public static WorkFreeDaysCountryModel Create(WorkFreeDaysCountry country) => new WorkFreeDaysCountryModel(country.Name, country.CountryCode);
}

public record WorkFreeDayStringModel(string Date, string Name);

public class GetWorkFreeDaysRequestHandler(GlobalAppSettings appSettings, IAuthorizationTokenAccessor authorizationTokenAccessor) : IRequestHandler<GetWorkFreeDaysRequest, GetWorkFreeDaysResponse>
{
    public async Task<GetWorkFreeDaysResponse> Handle(GetWorkFreeDaysRequest request, CancellationToken cancellationToken)
    {
        // The check runs before any settings are read.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageWorkingTimeSettings);

        // All later reads use this one snapshot, so the days, country and years come from the same
        // state.
        var settings = appSettings.GetSnapshot();

        var workFreeDays = settings.GetWorkFreeDays();

        var countryCode = settings.GetWorkFreeDaysCountryCode();
        var countryName = settings.GetWorkFreeDaysCountryName();
        var manualEntryYears = settings.GetWorkFreeDaysManualEntryYears();

        // The stored name is used only when a code exists; with no code, OtherCountry stands in
        // and any stored name is ignored.
        var country = countryCode != null ? new WorkFreeDaysCountry(countryName, countryCode) : WorkFreeDaysCountry.OtherCountry;

        return new GetWorkFreeDaysResponse(WorkFreeDaysCountryModel.Create(country),
            workFreeDays.Select(x =>
                new WorkFreeDayStringModel(
                    x.Value.Date.ToString(WorkFreeDaysService.WorkFreeDayDateFormat, System.Globalization.CultureInfo.InvariantCulture),
                    x.Value.Name)).ToArray(),
            manualEntryYears,
            WorkFreeDaysCountryModel.Create(WorkFreeDaysCountry.OtherCountry));
    }
}
