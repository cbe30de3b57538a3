using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

/// <summary>
/// A change of the tag editor to a tag (CommonId, the tag's group id) for a user, for a team's
/// members, or for the current user when neither is given.
/// </summary>
public interface ITagEditorUpdateRequest
{
    int CommonId { get; }

    int? UserId { get; }

    int? TeamId { get; }
}

public enum TagEditorUpdateType
{
    Group
}

/// <summary>
/// Changes the tags of users' tag timelines.
/// </summary>
public class TagEditorService(ITimelineService timelineService, IActivityReportDatabase activityReportDatabase, TagColorDatabase tagColorDatabase)
{
    /// <summary>
    /// Gives the user's tag with that group id the colour; NotFoundException when none of their
    /// tags has it.
    /// </summary>
    public async Task ChangeTagColorAsync(int groupId, string color, int? userId, CancellationToken cancellationToken)
    {
        foreach (var timeline in (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
                 .Where(t => t.OwnerId == userId && t.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name))
        {
            var tag = (await activityReportDatabase.GetActivityValuesAsync(timeline.PublishKey, cancellationToken).ConfigureAwait(false))
                .SelectMany(v => (v.Value<string>("tagCombination") ?? "").GetAllSingleTagsInSingleCasingFromTagCombination())
                .FirstOrDefault(t => ReportActivityReader.GetId(t.ToLowerInvariant()) == groupId);
            if (tag != null)
            {
                await tagColorDatabase.SaveAsync(timeline.OwnerId, tag, color, cancellationToken).ConfigureAwait(false);
                return;
            }
        }

        throw new NotFoundException($"Tag {groupId} not found.");
    }
}

/// <summary>
/// Runs a tag editor update in the background, one at a time per tag (cancelled through
/// CancelLongRunningTask with the key "{cancelName}:{CommonId}"), with a notification for the
/// current user while it runs.
/// </summary>
public class TagEditorLongUpdateTaskRunner(LongRunningTaskRunner longRunningTaskRunner, IUserAccessor userAccessor, TeamDatabase teamDatabase)
{
    public void StartAndForget(TagEditorUpdateType updateType, ITagEditorUpdateRequest request, string name, string cancelName, string inProgressTranslationKey, string errorTranslationKey,
        Func<int?, int, CancellationToken, Task> update)
    {
        var currentUserId = userAccessor.User.UserId;
        var key = $"{cancelName}:{request.CommonId}";
        longRunningTaskRunner.StartAndForget(key,
            CreateNotification.UserInProgress(currentUserId, name, null, key, inProgressTranslationKey, errorTranslationKey, null),
            async cancellationToken =>
            {
                var userIds = request.TeamId == null
                    ? [request.UserId ?? currentUserId]
                    : (await teamDatabase.GetAsync(request.TeamId.Value, cancellationToken).ConfigureAwait(false))?.Members.Select(m => m.UserId).Distinct().ToArray() ?? [];
                foreach (var userId in userIds)
                {
                    await update(userId, request.CommonId, cancellationToken).ConfigureAwait(false);
                }
            });
    }
}
