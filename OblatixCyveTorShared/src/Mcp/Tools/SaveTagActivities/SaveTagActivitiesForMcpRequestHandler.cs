/*
 * Checks a batch of tag activities from a tool call and turns each into a TagActivityToSave with
 * its tags and interval. It then ensures the current user's server tag timeline exists and saves
 * the whole batch through the tag service in one call. Every activity is checked before the
 * timeline is touched, so one bad activity stops the batch and SaveAsync is never reached. Any
 * exception, including one from the services or a cancellation, is logged and returned as the
 * response text instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.SaveTagActivities;

/// <summary>
/// Writes the tag activities into the current user's server tag timeline through the tag service,
/// as the day view's SaveTag does: the billable label is added as a tag, and every combination must
/// be approved.
/// </summary>
public class SaveTagActivitiesForMcpRequestHandler(
    ILogger<SaveTagActivitiesForMcpRequestHandler> logger,
    TagService tagService,
    ServerTagTimelineService serverTagTimelineService,
    IApprovedTagsContainerReader approvedTagsContainerReader,
    IUserAccessor userAccessor,
    GlobalAppSettings appSettings)
    : IRequestHandler<SaveTagActivitiesForMcpRequest, SaveTagActivitiesForMcpResponse>
{
    public async Task<SaveTagActivitiesForMcpResponse> Handle(SaveTagActivitiesForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // An empty array or one longer than 10000 throws here, before any lookup; the catch
            // below turns the message into the response.
            if (request.Activities.Length is < 1 or > 10000)
            {
                throw new ArgumentException("activities must hold 1 to 10000 tag activities.");
            }

            // The time zone is read once and used for the clock times of every activity.
            var timeZone = appSettings.GetSnapshot().GetTimeZoneInfoOrLocal();
            // The current user's approved tags are loaded once per call and checked against each
            // activity.
            var approvedTags = await approvedTagsContainerReader.GetAsync(userAccessor.User.UserId, cancellationToken).ConfigureAwait(false);
            var activities = request.Activities.Select(a =>
            {
                var tags = a.TagCombination.GetAllSingleTagsInSingleCasingFromTagCombination();
                // The billable label joins the tags before the approval check, so tags [a, b]
                // marked billable must be approved as [a, b, Billable].
                tags = a.IsBillable ? [..tags, TagLabels.Billable] : tags;
                // An empty tag list is rejected the same way as an unapproved one.
                if (tags.Length == 0 || !approvedTags.IsApproved(tags))
                {
                    throw new ArgumentException($"The tag combination '{a.TagCombination}' is not approved.");
                }

                // A null result from CreateValidOrNull becomes an ArgumentException that names
                // both times.
                var interval = ActivityTimeInterval.CreateValidOrNull(ToTime(a.StartTime, timeZone), ToTime(a.EndTime, timeZone))
                               ?? throw new ArgumentException($"The end time {a.EndTime:s} is not after the start time {a.StartTime:s}.");
                // The activity is saved under the display key of its full tag list, including the
                // billable label.
                return new TagActivityToSave(null, tags.GetDisplayKey(), a.Notes, interval);
            }).ToArray();

            // A null timeline stops the save with an exception, which the catch reports.
            var timeline = await serverTagTimelineService.EnsureServerTagTimelineCreatedForUserAsync(userAccessor.User, cancellationToken).ConfigureAwait(false)
                           ?? throw new InvalidOperationException("The tag timeline could not be created.");
            // TagModeModel is mapped to TagMode by member name, so both enums need the same names;
            // a missing name makes Enum.Parse throw.
            await tagService.SaveAsync(timeline, activities, Enum.Parse<TagMode>(request.TagMode.ToString()), null, cancellationToken).ConfigureAwait(false);

            return new SaveTagActivitiesForMcpResponse($"Saved {activities.Length} tag activities ({request.TagMode}).");
        }
        catch (Exception e)
        {
            // The catch covers everything above, including validation and cancellation.
            logger.LogError(e, "Error saving tag activities");
            // The caller only ever gets a response; on failure its text is the exception message.
            return new SaveTagActivitiesForMcpResponse(e.Message);
        }
    }

    /// <summary>
    /// A UTC time (ending in Z) is kept as it is; any other time is read as clock time of the zone
    /// with that zone's offset at the time, e.g. 09:00 in a +02:00 zone becomes 09:00+02:00, which
    /// is 07:00 UTC.
    /// </summary>
    private static DateTimeOffset ToTime(DateTime time, TimeZoneInfo timeZone) =>
        time.Kind == DateTimeKind.Utc ? new DateTimeOffset(time) : new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), timeZone.GetUtcOffset(time));
}
