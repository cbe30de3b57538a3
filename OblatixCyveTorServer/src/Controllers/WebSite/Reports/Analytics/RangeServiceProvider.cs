using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;

/// <summary>
/// A calendar of the work-free and extra working days set now.
/// </summary>
public class RangeServiceProvider(GlobalAppSettings appSettings)
{
    public RangeService Create()
    {
        var snapshot = appSettings.GetSnapshot();
        return new RangeService(snapshot.GetWorkFreeDays(), snapshot.GetAdditionalWorkDays());
    }
}
