/*
 * Serves an authenticated GET endpoint that takes a report group type and a comma-separated list
 * of URL-encoded group keys. It returns a title made of the matching group names joined by commas.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage
{
    [Route("ui-api/analytics/usageSingle")]
    public class UsageSingleController : Controller
    {
        private readonly IActivityReportDatabase _activityReportDatabase;

        public UsageSingleController(IActivityReportDatabase activityReportDatabase) => _activityReportDatabase = activityReportDatabase;

        [Authorize]
        [HttpGet("getTitle")]
        public async Task<GroupInfo> GetTitle(int type, string groupKeys)
        {
            var result = new GroupInfo();

            // Keys are split before URL-decoding, so an encoded comma inside a key stays part of
            // that key. The query is given CancellationToken.None, so it is not cancelled when the
            // request is aborted.
            ActivityReportCommonGroup[] groups = await _activityReportDatabase.GetCommonGroupsAsync((ReportGroupType)type, groupKeys.Split(',').Select(QueryStringHelper.UrlDecode).ToArray(), CancellationToken.None);
            
            // The title holds one name for each group the database returns, in the order it
            // returns them.
            result.Title = string.Join(",", groups.Select(k => k.Name));

            return result;

        }
    }
}
