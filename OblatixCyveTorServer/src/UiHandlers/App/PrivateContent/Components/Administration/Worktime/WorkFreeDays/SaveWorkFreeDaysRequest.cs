/*
 * Saves the edited work-free days, the selected country and the manual-entry years. The handler
 * checks permission and passes the days to WorkFreeDaysService. It then writes the other values
 * through a settings updater and commits them. The updater is tenant-scoped when multitenancy is
 * enabled and global otherwise. Any FormatException from these steps becomes a
 * BadHttpRequestException.
 */
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Worktime.WorkFreeDays;

[UiRequest(UiRequestAccess.Modify)]
public record SaveWorkFreeDaysRequest(WorkFreeDayModel[] Days, WorkFreeDaysCountryModel SelectedCountry, int[] ManualEntryYears) : IRequest<Unit>;

public record WorkFreeDayModel(DateOnly Date, string Name)
{
    /// <summary>
    /// A null input gives null instead of throwing.
    /// </summary>
    public static WorkFreeDayModel? Create(WorkDayWithName? workFreeDay) => workFreeDay is null ? null : new WorkFreeDayModel(workFreeDay.Date, workFreeDay.Name);
}

public class SaveWorkFreeDaysRequestHandler(WorkFreeDaysService workFreeDaysService, IAuthorizationTokenAccessor authorizationTokenAccessor,
    IMultitenancySettings multitenancySettings, GlobalAppSettings globalAppSettings) : IRequestHandler<SaveWorkFreeDaysRequest, Unit>
{
    public async Task<Unit> Handle(SaveWorkFreeDaysRequest request, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageWorkingTimeSettings);

        try
        {
            // The days are saved before the updater is opened, so if this throws, no settings are
            // changed. CancellationToken.None means a cancelled request does not stop the save.
            await workFreeDaysService.SaveAsync(request.Days.Select(x => new WorkDayWithName(x.Date, x.Name)).ToArray(), CancellationToken.None);

            using var updater = multitenancySettings.Enabled ? await globalAppSettings.GetUpdaterAsync() : await globalAppSettings.GetUpdaterForGlobalScopeAsync();

            updater.SetWorkFreeDaysManualEntryYears(request.ManualEntryYears);

            // A null selection and the OtherCountry code both mean no specific country. Both are
            // stored as null, and the get handler reads null back as OtherCountry.
            var isOtherCountry = request.SelectedCountry == null || request.SelectedCountry.CountryCode == WorkFreeDaysCountry.OtherCountry.CountryCode;

            // MustNotBeNull is reached only when isOtherCountry is false, and SelectedCountry is
            // non-null there.
            updater.SetWorkFreeDaysCountryCode(isOtherCountry ? null : request.SelectedCountry.MustNotBeNull().CountryCode);
            updater.SetWorkFreeDaysCountryName(isOtherCountry ? null : request.SelectedCountry.MustNotBeNull().Name);

            await updater.CommitAsync();
        }
        catch (FormatException)
        {
            throw new BadHttpRequestException("Invalid date format.");
        }

        return Unit.Value;
    }
}
