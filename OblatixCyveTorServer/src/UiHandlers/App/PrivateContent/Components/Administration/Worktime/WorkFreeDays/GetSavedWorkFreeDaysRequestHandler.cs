/*
 * Returns the saved work-free days for display. It checks that the caller may manage working-time
 * settings, then reads the days from a global settings snapshot. Each stored day is turned into a
 * model holding its date, formatted as a string, and its name.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using System.Globalization;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Worktime.WorkFreeDays
{
    public class GetSavedWorkFreeDaysRequestHandler : IRequestHandler<GetSavedWorkFreeDaysRequest, GetSavedWorkFreeDaysResponse>
    {
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly GlobalAppSettings _globalAppSettings;

        public GetSavedWorkFreeDaysRequestHandler(IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings globalAppSettings)
        {
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _globalAppSettings = globalAppSettings;
        }
        public async Task<GetSavedWorkFreeDaysResponse> Handle(GetSavedWorkFreeDaysRequest request, CancellationToken cancellationToken)
        {
            // This is the working-time management permission, checked before any settings are
            // read.
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageWorkingTimeSettings);
            // Each item is a pair, and only its Value, which carries the date and name, is used
            // below.
            var workFreeDays = _globalAppSettings.GetSnapshot().GetWorkFreeDays();
            // ToArray runs the projection right away, so the response holds a finished array.
            var uiPresentableFreeDays = workFreeDays.Select(x =>
            {
                // The date uses the format shared with WorkFreeDaysService and the invariant
                // culture. This keeps the string from varying with the server's locale.
                return new WorkFreeDayStringModel(
                    x.Value.Date.ToString(WorkFreeDaysService.WorkFreeDayDateFormat, CultureInfo.InvariantCulture),
                    x.Value.Name);
            }).ToArray();
            return new GetSavedWorkFreeDaysResponse(uiPresentableFreeDays);
        }
    }
}
