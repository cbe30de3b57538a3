/*
 * Saves a tag combination, with notes, over one or more time intervals on a user's server tag
 * timeline, and returns that user's tagged activities for the requested date. Handle checks input
 * access and validates the normalized tags against the user's approved set before taking an update
 * lock on the timeline. Under the lock it reads the report and the activities of the affected
 * days, saves through the tag service, and builds a display model from the updated activities,
 * group lists and groups. The private helpers turn request intervals into time-zone-aware
 * intervals and group lists into display groups.
 */
using Autofac;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.ServerTagging.DayView;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class SaveTagRequestHandler(
	TagService tagService,
	ServerTagTimelineService serverTagTimelineService,
	TimelineLockService timelineLockService,
	IActivityReportDatabase activityReportDatabase,
	IActivityReader activityReader,
	IUserAccessor userAccessor,
	TimelineEnvironmentDatabase timelineEnvironmentDatabase,
	TimelineServiceHelper timelineServiceHelper,
	GlobalAppSettings globalAppSettings,
	TagEditingUserHelper tagEditingUserHelper, IApprovedTagsContainerReader approvedTagsContainerReader) :
	IRequestHandler<SaveTagRequest, SaveTagResponse>
{
	public async Task<SaveTagResponse> Handle(SaveTagRequest request, CancellationToken cancellationToken)
	{
		// One settings snapshot supplies both the day-start shift and the time zone, so every day
		// boundary and offset in this request comes from the same settings.
		IGlobalAppSettingsSnapshot snapshot = globalAppSettings.GetSnapshot();
		DayStartShift dayStartShift = snapshot.GetDayStartShift();

		var user = await tagEditingUserHelper.GetUserForTagEditingAsync(request.UserId, CancellationToken.None)
			.ConfigureAwait(false);
		var timeline = await serverTagTimelineService.EnsureServerTagTimelineCreatedForUserAsync(user, cancellationToken) ??
			throw new NotFoundException($"Tag timeline not found for user {user.UserId}.");

		var timelineEnvironment = await timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, cancellationToken);
		// Saving needs Input access to the timeline; without it the request ends in a
		// SecurityException before any tag work is done.
		bool hasAccessToTimeline = await timelineServiceHelper.HasAccessToTimelineAsync(timeline.OwnerId,
			timeline.GetDeviceDisplayName(timelineEnvironment), timeline.EnvironmentId, TimelineAccessType.Input,
			CancellationToken.None);
		if (!hasAccessToTimeline)
		{
			throw new SecurityException("Not allowed.");
		}

		// The requested combination is split into single tags in one casing, so the approval check
		// and the display key built below both use this normalized set.
		var tags = request.TagCombination
				.GetTagCombinationDisplayKeyFromName()
				.GetAllSingleTagsInSingleCasingFromTagCombination()
			;
		if (request.IsBillable)
		{
			tags = tags.Append(TagLabels.Billable).ToArray();
		}

		var approvedTags = await approvedTagsContainerReader.GetAsync(user.UserId, cancellationToken);
		// A combination with any unapproved tag returns status 406 with no model. The check runs
		// before the lock is taken, so a rejected request never holds the timeline.
		if (!approvedTags.IsApproved(tags))
		{
			return new SaveTagResponse(null, 406);
		}

		// The display key is built from the final tag set, so it includes the Billable label when
		// that flag was set.
		string tagCombination = tags.GetDisplayKey();

		// The lock waits up to ten seconds. It is released in the finally block on every path,
		// including the early return and any exception.
		SingleTimelineLock timelineLock = await timelineLockService
			.LockAndGetTimelineForUpdateAsync(timeline.TimelineKey,
				TimeSpan.FromSeconds(10), CancellationToken.None);
		try
		{
			var report = await activityReportDatabase.GetReportAsync(timelineLock.Timeline.PublishKey, CancellationToken.None);

			// The read range is widened to whole shifted days. An interval starting at 14:00 on
			// one day and another ending at 09:00 two days later give a query from the start of
			// the first day to the end of the third. An empty interval array makes Min throw.
			DateTime queryStart = DateOnly.FromDateTime(request.TimeIntervals.Min(x => x.Start)).StartDateTime(dayStartShift);
			DateTime queryEnd = DateOnly.FromDateTime(request.TimeIntervals.Max(t => t.End)).EndDateTime(dayStartShift);
			var query =
				new GetActivitiesQuery.General(
					[timeline.TimelineKey],
					queryStart,
					queryEnd);
			ActivityReaderResult readerResult = await activityReader.GetBatchAsync(query, cancellationToken).ConfigureAwait(false);
			var result = await tagService.SaveTagActivityAsync(
				timelineLock.Timeline,
				report,
				readerResult,
				request.ActivityId,
				tagCombination,
				request.Notes,
				GetActivityTimeIntervals(request.TimeIntervals, request.EachDay, request.OnlyWeekdays,
					snapshot.GetTimeZoneInfoOrLocal()),
				timelineLock.Timeline.OwnerId == userAccessor.User.UserId
					? null
					: userAccessor.User.Username,
				CancellationToken.None);

			// Both bounds are inclusive, so an activity that crosses a shifted day boundary
			// appears on every day it touches.
			var activityResults = result.ActivitiesAfterUpdate.Activities.Values
				.Where(a => a.StartTime.AsStartDateOnly(dayStartShift) <= request.Date &&
				            a.EndTime.AsEndDateOnly(dayStartShift) >= request.Date)
				.ToArray()
				;

			// No activity on the requested date gives a response with a null model, unlike the 406
			// rejection above.
			if (activityResults.Length == 0)
			{
				return new SaveTagResponse(null);
			}

			// Only group lists referenced by the kept activities are collected, and activities
			// without a group list are skipped here.
			var groupListIdsForDate = activityResults
				.Select(a => a.GroupListId)
				.WhereNotNull()
				.Distinct()
				.ToHashSet();
			var groupListIndicesForDate = result.ActivitiesAfterUpdate.GroupLists
				.Where(gl => groupListIdsForDate.Contains(gl.Key))
				.Select(gl => gl.Value)
				.ToArray()
				;
			// A group list with null GroupIds counts as having no groups.
			var groupIdsForDate = groupListIndicesForDate.SelectMany(a => a.GroupIds ?? []).Distinct().ToHashSet();
			var groupsForDate = result.ActivitiesAfterUpdate.Groups
				.Where(g => groupIdsForDate.Contains(g.Key))
				.ToDictionary(g => g.Key, g => g.Value);

			var calculatedActivityIdFactory = new CalculatedActivityIdFactory();
			var timelineModel = new TimelineDetailsModel(timeline.TimelineKey,
				timeline.Schema.Type.Name,
				timeline.GetTimelineTypeName(),
				elevateWhenRunning: false,
				storeAllActivities: false,
				null,
				false,
				CreateGroups(groupListIndicesForDate, groupsForDate),
				activityResults
					.Select(a => TimelineActivityModel.CreateFromTag(a,
						(result.ActivitiesAfterUpdate.GroupLists[a.GroupListId.MustNotBeNull()].GroupIds ?? []).Select(id => result.ActivitiesAfterUpdate.Groups[id]).ToList(),
						request.Date, dayStartShift, timeline.Schema.Type.Name, null, calculatedActivityIdFactory,
						result.ActivitiesAfterUpdate.GroupLists[a.GroupListId.MustNotBeNull()]))
					.OrderBy(a => a.StartTime)
					.ToArray());
			return new SaveTagResponse(timelineModel);
		}
		finally
		{
			timelineLock?.Dispose();
		}
	}

	private ActivityTimeInterval[] GetActivityTimeIntervals(TagTimeInterval[] timeIntervals, bool eachDay,
		bool onlyWeekdays, TimeZoneInfo timeZone)
	{
		// When eachDay is set, only one interval is allowed, because that interval is the one
		// expanded into days.
		if (timeIntervals.Length > 1 & eachDay)
		{
			throw new ArgumentException("Cannot have multiple time intervals when eachDay is true.");
		}

		// SaveTagHelper may expand each interval into several, for example one per day, optionally
		// weekdays only. Each result is then converted in the configured time zone.
		return timeIntervals.SelectMany(i =>
				SaveTagHelper.GetTagTimeIntervals(i.Start, i.End, eachDay, onlyWeekdays))
			.Select(x => Create(x, timeZone))
			.ToArray();
	}

	/// <summary>
	/// Start and end each get their own UTC offset, so an interval that crosses a daylight-saving
	/// change keeps the correct local time at both ends.
	/// </summary>
	private ActivityTimeInterval Create(Interval<DateTimeSeconds> timeInterval,
		TimeZoneInfo timeZone) =>
		ActivityTimeInterval.CreateValidOrNull(
			new DateTimeOffset(timeInterval.Start, timeZone.GetUtcOffset(timeInterval.Start)),
			new DateTimeOffset(timeInterval.End, timeZone.GetUtcOffset(timeInterval.End)))!;

	private TimelineGroupModel[] CreateGroups(IEnumerable<ReportGroupList> groupLists,
		IDictionary<int, ReportGroup> groups)
	{
		// The group list id becomes the group's string id. The color comes from the group list and
		// its groups and is prefixed with '#'.
		return groupLists
			.Select(gl => new { GroupList = gl, Groups = (gl.GroupIds ?? []).Select(id => groups[id]).ToArray() })
			.Select(x => new TimelineGroupModel(null, x.GroupList.GroupListId.ToString(),
				x.Groups.GetTagName(), x.Groups.IsTagBillable(),
				$"#{TagUtil.GetColor(x.GroupList.Color, x.Groups, g => g.Color, g => g.SkipColor)}"))
			.ToArray();
	}
}
