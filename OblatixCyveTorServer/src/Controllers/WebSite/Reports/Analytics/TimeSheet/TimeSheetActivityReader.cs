/*
 * Streams one timeline's activities in a range and splits each one's tag combination into single
 * tags. It keeps either all activities or only the billable ones. Each kept activity goes to the
 * callback as a timesheet activity carrying its user and device names.
 */
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

/// <summary>
/// Reads the activities of a tag timeline that overlap from..to (clock times of the server's time
/// zone) as timesheet activities; with onlyBillable those tagged Billable alone.
/// </summary>
public class TimeSheetActivityReader(IActivityReader activityReader)
{
    public async Task EnumerateActivitiesAsync(ServerUser user, Timeline timeline, TimelineEnvironment? environment, DateTime from, DateTime to, bool onlyBillable,
        DayStartShift dayStartShift, Action<TimeSheetActivity> onActivity, CancellationToken cancellationToken)
    {
        await foreach (var activity in activityReader.GetAsync(new GetActivitiesQuery.General([timeline.TimelineKey], from, to), cancellationToken).ConfigureAwait(false))
        {
            // A missing tagCombination value is read as an empty combination.
            var tags = TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(activity.Values.Value<string>("tagCombination") ?? "");
            // Billable is matched ignoring case and is then removed from the tags passed on, so it
            // shows only as IsBillable.
            var isBillable = tags.Contains(TagLabels.Billable, StringComparer.OrdinalIgnoreCase);
            if (!onlyBillable || isBillable)
            {
                // When the timeline has no device display name, the name falls back to its
                // environment id.
                onActivity(new TimeSheetActivity(activity, tags.Where(t => !t.Equals(TagLabels.Billable, StringComparison.OrdinalIgnoreCase)).ToArray(), isBillable,
                    activity.Values.Value<string>("notes") ?? "", user.DisplayName, timeline.GetDeviceDisplayName(environment) ?? timeline.EnvironmentId));
            }
        }
    }
}
