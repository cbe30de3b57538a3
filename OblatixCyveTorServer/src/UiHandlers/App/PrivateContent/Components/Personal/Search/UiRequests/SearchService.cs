/*
 * Runs a signed-in user's activity searches over their timelines and pages the results for the UI.
 * It also exports, deletes and tags the activities that match. GetTimelinesAsync picks the
 * timelines that a query covers. The private EnumerateAsync turns the query's From/To dates,
 * shifted by the configured day start, into a search window for ActivitySearcher. It also enforces
 * MaxCount and MaxEndTime. The public methods read that stream, and every write goes through
 * ExecuteWithRetry, which passes the updated timeline returned by each step on to the next step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.Exporter;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Searching;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimelineEntities;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Search.UiRequests;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using ActivityReader = Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Intervals = Oblatix.CyveTor.Shared.Intervals;
using TranslationServices = Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

using Timelines = global::Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// Holds no state of its own besides the injected services, so each call reloads timelines and
/// settings.
/// </summary>
public class SearchService(ITimelineService timelineService,
	TimelineEnvironmentDatabase timelineEnvironmentCache,
	GlobalAppSettings globalAppSettings,
	ActivityService activityService,
	ReportService reportService,
	TagService tagService,
	IUserDatabase userDatabase,
	ServerTagTimelineService serverTagTimelineService,
	ActivityExporterService activitySearchExporterService,
	TimelinesViewHelper timelinesViewHelper,
	ActivitySearcher activitySearcher,
	ActivityReader.IActivityReader activityReader)
{
	/// <summary>
	/// Newest end time first. The page cut in SearchAsync and the day counting in TagAllAs both
	/// assume this descending order.
	/// </summary>
	private static readonly ActivityReader.EnumerateActivitiesOrder DefaultOrder = new(ActivityReader.EnumerateActivitiesOrderField.EndTime, ActivityReader.EnumerateActivitiesOrderDirection.Descending);

	/// <summary>
	/// Streams one page of results: date markers and matched activities, then always exactly one
	/// load-more item at the end.
	/// </summary>
	public async IAsyncEnumerable<SearchResponseItem> SearchAsync(SearchQuery query, bool waitForReports, TranslationServices.ITranslation translation, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		var timelines = await GetTimelinesAsync(query, cancellationToken).ConfigureAwait(false);

		if (waitForReports)
		{
			foreach (var timeline in timelines)
			{
				// Waits, with a five-second limit per timeline, for the "Activity" report to reach
				// the timeline's last change sequence. The waits run one after another, so many
				// timelines add up.
				await reportService.WaitForReportAsync("Activity", timeline.PublishKey, timeline.GetLastChangeId()?.Sequence, TimeSpan.FromSeconds(5L), cancellationToken).ConfigureAwait(false);
			}
		}

		ActivityReportActivity? lastActivity = null;
		ActivityReportActivity? lastUniqueActivity = null;
		var uniqueActivitiesCount = 0;

		var order = DefaultOrder;

		// MaxCount is cleared for the inner enumeration so the page limit is applied here instead.
		// Applying it here lets the page run past the limit while activities still share the last
		// shown end time.
		await using var searchProgressEnumerator = EnumerateAsync(query with { MaxCount = null }, timelines, order, cancellationToken).ConfigureAwait(false).GetAsyncEnumerator();

		while (await searchProgressEnumerator.MoveNextAsync())
		{
			SearchResponseItem? yieldItem = null;

			var searchProgressActivity = searchProgressEnumerator.Current;
			switch (searchProgressActivity)
			{
				case ActivitySearchProgress.DateActivitySearchProgress dateActivity:
					yieldItem = new SearchResponseDateItem(dateActivity.Date);
					break;

				case ActivitySearchProgress.MatchedActivityActivitySearchProgress activity:
					uniqueActivitiesCount++;
					// Past the limit (default 100), an activity whose end time equals the last
					// shown one is still shown. For example, with MaxCount 2 and end times 10:00,
					// 9:00, 9:00, 8:00, both 9:00 rows are shown. The 8:00 row stops the page, and
					// the next page resumes before 9:00.
					if (uniqueActivitiesCount > (query.MaxCount ?? 100) && lastUniqueActivity?.EndTime != activity.Activity.EndTime)
					{
						// This activity is not yielded. It only marks that more results exist.
						lastActivity = activity.Activity;
						break;
					}

					lastUniqueActivity = activity.Activity;
					yieldItem = SearchResponseActivityItem.Create(activity.Activity, translation);
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(searchProgressActivity));
			}

			if (yieldItem != null)
			{
				yield return yieldItem;
			}

			// Stops after the first activity that falls outside the page, so nothing further is
			// read from the searcher.
			if (lastActivity != null)
			{
				break;
			}
		}

		// The load-more item carries a query that resumes strictly before the end time of the last
		// activity shown on this page, so the first activity left off is on the next page; it is
		// null when the results ran out, so the client knows there is nothing more.
		yield return new SearchResponseLoadMoreItem(lastActivity != null ? query with { MaxEndTime = (lastUniqueActivity ?? lastActivity).EndTime.DateTime } : null);
	}

	/// <summary>
	/// Lists the distinct, sorted timeline type names and the environments of the user's timelines
	/// that have a public change log. It also reports whether the current device is one of those
	/// environments.
	/// </summary>
	public async Task<SearchOptions> GetSearchOptionsAsync(int userId, CancellationToken cancellationToken)
	{
		var timelines = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(t => t.OwnerId == userId && t.PublicChangeLog != null).ToArray();

		var (environmentsByEnvironmentId, thisDeviceIsInEnvironments) = await GetDevicesAsync(timelines.Select(t => t.EnvironmentId).ToArray(), cancellationToken).ConfigureAwait(false);

		return new SearchOptions(
			[.. timelines.Select(t => t.Schema.Type.Name).Distinct().OrderBy(t => t)],
			[.. environmentsByEnvironmentId.Select(e => e.Value)],
			thisDeviceIsInEnvironments);
	}

	/// <summary>
	/// Writes every activity matching the query to a new export file, without paging.
	/// </summary>
	public async Task ExportAsync(SearchQuery query, ExportType exportType, string fileName, CancellationToken cancellationToken)
	{
		var timelines = await GetTimelinesAsync(query, cancellationToken).ConfigureAwait(false);
		var (environments, _) = await GetDevicesAsync(timelines.Select(t => t.EnvironmentId).Distinct().ToArray(), cancellationToken).ConfigureAwait(false);

		await using var exporter = await activitySearchExporterService.OpenAsync(globalAppSettings.GetSnapshot().GetExportSettings(),
			fileName,
			exportType,
			query.TimelineTypes?.Length == 1 ? query.TimelineTypes.First() : null,
			query.TimelineTypes?.Length == 1 ? timelines.FirstOrDefault()?.Schema.Type.BaseType?.Name : null,
			true, cancellationToken).ConfigureAwait(false);

		await exporter.ExportHeaderAsync(cancellationToken);
		await foreach (var activity in EnumerateAsync(query, DefaultOrder, cancellationToken).ConfigureAwait(false))
		{
			var exportActivityResult = await ExportActivityAsync(exporter, query.From, query.To, environments[activity.Timeline.EnvironmentId].Name, activity, cancellationToken).ConfigureAwait(false);
			// A false result from the exporter ends the export early.
			if (!exportActivityResult)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Exports the activities the user picked by id. The picks are grouped by timeline key, and
	/// keys of timelines the user does not own are dropped.
	/// </summary>
	public async Task ExportSelectedAsync(int userId, ActivityIdWithTimelineKey[] activitiesToExport, ExportType exportType, string fileName, CancellationToken cancellationToken)
	{
		// With nothing selected, the method returns before any exporter is opened.
		if (activitiesToExport.Length == 0)
		{
			return;
		}

		var (activityIdsByTimelineKey, timelines) = await GetTimelinesForSelectedActivitiesAsync(userId, activitiesToExport, cancellationToken).ConfigureAwait(false);
		var (environments, _) = await GetDevicesAsync(timelines.Select(t => t.EnvironmentId).Distinct().ToArray(), cancellationToken).ConfigureAwait(false);
		// A schema type is passed only if all involved timelines share one type name.
		var selectedChangeLogSchemaType = (timelines.Select(t => t.Schema.Type).DistinctBy(s => s.Name).Count() == 1 ? timelines.First().Schema.Type : null);
		var selectedBaseType = selectedChangeLogSchemaType?.BaseType;

		await using var exporter = await activitySearchExporterService.OpenAsync(
			globalAppSettings.GetSnapshot().GetExportSettings(),
			fileName,
			exportType,
			selectedChangeLogSchemaType?.Name,
			selectedBaseType?.Name,
			true, cancellationToken).ConfigureAwait(false);

		// Per-timeline reads are chained lazily, so activities come out timeline by timeline and
		// are not sorted across timelines.
		var activities = AsyncEnumerable.Empty<ActivityReportActivity>();
		foreach (var timelineKey in timelines.Select(t => t.TimelineKey))
		{
			activities = activities.Concat(activityReader.GetAsync(new ActivityReader.GetActivitiesQuery.ByActivityId(timelineKey, activityIdsByTimelineKey[timelineKey]), cancellationToken));
		}

		await exporter.ExportHeaderAsync(cancellationToken);
		await foreach (var activity in activities.ConfigureAwait(false))
		{
			// No date bounds are passed here, because selected activities are not limited to a
			// date range.
			var exportActivityResult = await ExportActivityAsync(exporter, null, null, environments[activity.Timeline.EnvironmentId].Name, activity, cancellationToken).ConfigureAwait(false);
			if (!exportActivityResult)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Turns the optional From/To dates into day-start-shifted DateTimes for the exporter. It
	/// returns the exporter's result, where false means stop.
	/// </summary>
	private async Task<bool> ExportActivityAsync(ActivityExporter exporter, DateOnly? from, DateOnly? to, string environmentName, ActivityReportActivity activity, CancellationToken cancellationToken)
	{
		var dayStartShift = (TimeSpan)GetDayStartShift();
		return await exporter.ExportActivityAsync(activity, environmentName, from?.StartDateTime(dayStartShift), to?.EndDateTime(dayStartShift), cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// For each timeline, collects all matching activity ids first and then deletes them in chunks.
	/// </summary>
	public async Task DeleteAllAsync(SearchQuery query, int chunkSize = 1000, CancellationToken cancellationToken = default)
	{
		var timelines = await GetTimelinesAsync(query, cancellationToken).ConfigureAwait(false);

		foreach (var timeline in timelines)
		{
			var activityIds = await EnumerateAsync(query, timeline, DefaultOrder, cancellationToken).Select(a => a.ActivityId).ToArrayAsync(cancellationToken).ConfigureAwait(false);
			await DeleteActivitiesAsync(timeline, activityIds, chunkSize, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Deletes user-selected activities. As with export, keys of timelines the user does not own
	/// are skipped.
	/// </summary>
	public async Task DeleteSelectedAsync(int userId, ActivityIdWithTimelineKey[] activitiesToDelete, int chunkSize = 1000, CancellationToken cancellationToken = default)
	{
		if (activitiesToDelete.Length == 0)
		{
			return;
		}

		var (activityIdsByTimelineKey, timelines) = await GetTimelinesForSelectedActivitiesAsync(userId, activitiesToDelete, cancellationToken).ConfigureAwait(false);

		foreach (var timeline in timelines)
		{
			await DeleteActivitiesAsync(timeline, activityIdsByTimelineKey[timeline.TimelineKey], chunkSize, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Uses one delete call per chunk. For example, 2500 ids with chunkSize 1000 make calls of
	/// 1000, 1000 and 500. The timeline returned by each call is used for the next chunk. A
	/// chunkSize below 1 makes Chunk throw.
	/// </summary>
	private async Task DeleteActivitiesAsync(Timeline timeline, int[] activityIds, int chunkSize, CancellationToken cancellationToken)
	{
		foreach (var activityIdChunk in activityIds.Chunk(chunkSize))
		{
			timeline = await ExecuteWithRetry(timeline, async tryTimeline =>
			{
				var (actualTimeline, _) = await activityService.DeleteActivitiesAsync(tryTimeline, activityIdChunk, cancellationToken: cancellationToken).ConfigureAwait(false);
				return actualTimeline;
			}, cancellationToken);
		}
	}

	/// <summary>
	/// Tags every matching activity's time span on the user's server tag timeline. It works in
	/// batches of about 30 days so that no single save gets too large.
	/// </summary>
	public async Task TagAllAs(SearchQuery query, int? activityId, string notes, string tagCombination, bool isBillable, TagMode tagMode, CancellationToken cancellationToken)
	{
		var serverUser = await GetServerUserAsync(query.UserId, cancellationToken).ConfigureAwait(false);
		// The tag timeline is created if needed. A null result is reported as NotFoundException.
		var timeline = await serverTagTimelineService.EnsureServerTagTimelineCreatedForUserAsync(serverUser, cancellationToken).ConfigureAwait(false) ?? throw new NotFoundException($"Tag timeline not found for user {serverUser.UserId}.");

		var dayStartShift = (TimeSpan)GetDayStartShift();
		var tags = TagUtil.GetTagCombinationDisplayKeyFromName(tagCombination).GetAllSingleTagsInSingleCasingFromTagCombination();

		if (isBillable)
		{
			// The billable label is added to the tag set, and the combined tags become one display
			// key.
			tags = [.. tags, TagLabels.Billable];
		}

		var displayKey = TagUtil.GetDisplayKey(tags);

		var timeIntervals = new List<Intervals.Interval<DateTimeOffset>>();
		DateOnly? currentDate = null;
		var updatedTimeline = timeline;
		var hasMoreActivities = true;

		// Each pass re-runs the search from the newest activity down to the current To date. A
		// pass stops at the first activity of the 31st date it sees, saves what it gathered, and
		// repeats if it stopped early.
		while (hasMoreActivities)
		{
			hasMoreActivities = false;
			var dateCount = 0;

			await foreach (var activity in EnumerateAsync(query, DefaultOrder, cancellationToken).ConfigureAwait(false))
			{
				var newDate = activity.EndTime.AsEndDateOnly(dayStartShift);
				// A new day is counted only when the date goes down, which relies on DefaultOrder
				// being descending by end time.
				if (!currentDate.HasValue || newDate < currentDate.Value)
				{
					dateCount++;
				}

				if (dateCount > 30)
				{
					// The next pass ends at this activity's date. The activity was not added to
					// this pass, so it is picked up there.
					query = query with { To = activity.EndTime.DateTime.ToDateOnly() };
					hasMoreActivities = true;
					// currentDate is kept across passes, so the date where the last pass stopped
					// is not counted again as a new day.
					currentDate = newDate;
					break;
				}

				currentDate = newDate;
				timeIntervals.Add(new Intervals.Interval<DateTimeOffset>(activity.StartTime, activity.EndTime));
			}

			await SaveTimeTimeIntervalsAsTagsAsync(timeIntervals, activityId, displayKey, notes, updatedTimeline, tagMode, dayStartShift, cancellationToken).ConfigureAwait(false);
			timeIntervals.Clear();
		}
	}

	/// <summary>
	/// Tags caller-supplied intervals directly, with the same tag and billable handling as TagAllAs
	/// but with no search.
	/// </summary>
	public async Task TagSelectedAs(int userId, int? activityId, string notes, string tagCombination, bool isBillable, TagMode tagMode, IEnumerable<Intervals.Interval<DateTimeOffset>> timeIntervals, CancellationToken cancellationToken)
	{
		var dayStartShift = (TimeSpan)GetDayStartShift();
		var serverUser = await GetServerUserAsync(userId, cancellationToken).ConfigureAwait(false);
		var timeline = await serverTagTimelineService.EnsureServerTagTimelineCreatedForUserAsync(serverUser, cancellationToken).ConfigureAwait(false) ?? throw new NotFoundException($"Tag timeline not found for user {serverUser.UserId}.");
		var tags = TagUtil.GetTagCombinationDisplayKeyFromName(tagCombination).GetAllSingleTagsInSingleCasingFromTagCombination();
		if (isBillable)
		{
			tags = [.. tags, TagLabels.Billable];
		}

		var displayKey = TagUtil.GetDisplayKey(tags);

		// Cancellation is checked once before saving. ExecuteWithRetry checks it again before each
		// per-date save.
		cancellationToken.ThrowIfCancellationRequested();
		await SaveTimeTimeIntervalsAsTagsAsync(timeIntervals, activityId, displayKey, notes, timeline, tagMode, dayStartShift, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Splits each interval into pieces per day-start-shifted date and groups the pieces by date,
	/// then makes one tag save per date. An interval crossing a day boundary therefore feeds two or
	/// more saves. The timeline returned by each save is used for the next save.
	/// </summary>
	private async Task SaveTimeTimeIntervalsAsTagsAsync(IEnumerable<Intervals.Interval<DateTimeOffset>> timeIntervals, int? activityId, string displayKey, string notes, Timeline updatedTimeline, TagMode tagMode, TimeSpan dayStartShift, CancellationToken cancellationToken)
	{
		var activitesToSaveByDate = timeIntervals
			.SelectMany(i => GetIntervalsByDate(i.Start, i.End, dayStartShift))
			.GroupBy(i => i.Item1)
			.Select(i => i.Select(i => i.Item2))
			.ToArray();

		foreach (var activityIntervals in activitesToSaveByDate)
		{
			var activitiesToSave = activityIntervals.Select(ti => new TagActivityToSave(activityId, displayKey, notes, ti)).ToArray();

			updatedTimeline = await ExecuteWithRetry(updatedTimeline, async timeline =>
			{
				var result = await tagService.SaveAsync(timeline, activitiesToSave, tagMode, cancellationToken: cancellationToken).ConfigureAwait(false);
				return result.UpdatedTimeline;
			}, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Splits a span at shifted day boundaries, building each piece through
	/// ActivityTimeInterval.CreateValidOrNull.
	/// </summary>
	private IEnumerable<(DateOnly, Timelines.ChangeLogs.ActivityTimeInterval)> GetIntervalsByDate(DateTimeOffset startTime, DateTimeOffset endTime, TimeSpan dayStartShift)
	{
		return startTime.GetIntervalsByDate(endTime, dayStartShift, Timelines.ChangeLogs.ActivityTimeInterval.CreateValidOrNull);
	}

	/// <summary>
	/// Returns the user's timelines that have a public change log. A null TimelineTypes or
	/// EnvironmentIds list means no restriction on that field.
	/// </summary>
	private async Task<Timeline[]> GetTimelinesAsync(SearchQuery query, CancellationToken cancellationToken)
	{
		var timelines = await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);

		return timelines.Where(t =>
			t.OwnerId == query.UserId &&
			(query.TimelineTypes == null || query.TimelineTypes.Contains(t.Schema.Type.Name)) &&
			(query.EnvironmentIds == null || query.EnvironmentIds.Contains(t.EnvironmentId)) &&
			t.PublicChangeLog != null).ToArray();
	}

	private async Task<(Dictionary<string, int[]> ActivityIdsByTimelineKey, Timeline[] Timelines)> GetTimelinesForSelectedActivitiesAsync(int userId, ActivityIdWithTimelineKey[] selectedActivities, CancellationToken cancellationToken)
	{
		// Duplicate picks for the same timeline key are merged into one id array per key. Repeated
		// activity ids stay repeated.
		var activityIdsByTimelineKey = selectedActivities.GroupBy(a => a.TimelineKey).ToDictionary(g => g.Key, g => g.Select(a => a.ActivityId).ToArray());
		var timelines = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
			.Where(t => t.OwnerId == userId && activityIdsByTimelineKey.ContainsKey(t.TimelineKey)).ToArray();

		return (activityIdsByTimelineKey, timelines);
	}

	private async Task<ServerUser> GetServerUserAsync(int userId, CancellationToken cancellationToken)
	{
		var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false);
		// Single throws unless exactly one user matches the id.
		return users.Single();
	}

	/// <summary>
	/// Maps environment ids to search environments with display names, keeping only ids that the
	/// environment cache knows. The second value is true when the current device's environment is
	/// among them.
	/// </summary>
	private async Task<(Dictionary<string, SearchEnvironment> Environments, bool ActiveEnvironmentIsInEnvironments)> GetDevicesAsync(IEnumerable<string> timelinesEnvironmentIds, CancellationToken cancellationToken)
	{
		var environmentIds = timelinesEnvironmentIds.ToHashSet();
		var settings = globalAppSettings.GetSnapshot();
		var currentDeviceInfo = settings.GetCurrentSystemEnvironment();
		var environmentsById = (await timelineEnvironmentCache.GetAllAsync(cancellationToken).ConfigureAwait(false))
			.Where(e => environmentIds.Contains(e.Environment.EnvironmentId))
			.Select(e => new SearchEnvironment(e.Environment.EnvironmentId, timelinesViewHelper.GetDeviceName(e.Environment.EnvironmentId, currentDeviceInfo.EnvironmentId, () => e.DeviceDisplayName)))
			.ToDictionary(e => e.EnvironmentId, e => e);

		return (environmentsById, environmentsById.ContainsKey(currentDeviceInfo.EnvironmentId));
	}

	/// <summary>
	/// Searches every timeline the query covers and drops date markers, yielding matched activities
	/// only.
	/// </summary>
	public async IAsyncEnumerable<ActivityReportActivity> EnumerateAsync(SearchQuery query, ActivityReader.EnumerateActivitiesOrder order, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		var timelines = await GetTimelinesAsync(query, cancellationToken).ConfigureAwait(false);

		await foreach (var activitySearchProgress in EnumerateAsync(query, timelines, order, cancellationToken))
		{
			if (activitySearchProgress is ActivitySearchProgress.MatchedActivityActivitySearchProgress progress)
			{
				yield return progress.Activity;
			}
		}
	}

	/// <summary>
	/// Searches just the given timeline and does not check it against the query's owner, type or
	/// environment filters.
	/// </summary>
	public async IAsyncEnumerable<ActivityReportActivity> EnumerateAsync(SearchQuery query, Timeline timeline, ActivityReader.EnumerateActivitiesOrder order, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		await foreach (var activitySearchProgress in EnumerateAsync(query, [timeline], order, cancellationToken))
		{
			if (activitySearchProgress is ActivitySearchProgress.MatchedActivityActivitySearchProgress progress)
			{
				yield return progress.Activity;
			}
		}
	}

	private async IAsyncEnumerable<ActivitySearchProgress> EnumerateAsync(SearchQuery query, Timeline[] timelines, ActivityReader.EnumerateActivitiesOrder order, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		// The day start shift moves the From/To date bounds. MaxEndTime, when set, replaces the
		// upper bound.
		var dayStartShift = (TimeSpan)GetDayStartShift();

		var searchProgresses = activitySearcher.SearchWithProgressAsync(new ActivitySearcherQuery([.. timelines.Select(t => t.TimelineKey)],
				query.From.StartDateTime(dayStartShift),
				query.MaxEndTime ?? query.To.EndDateTime(dayStartShift),
				query.Filter,
				order,
				query.OnlyUntagged),
			cancellationToken);

		// The counter starts at 1 and is incremented after comparison, so with MaxCount 3 the
		// fourth match breaks. A null MaxCount makes the comparison false and sets no limit.
		// Matches skipped by the MaxEndTime check below still count.
		var progressActivityCount = 1;
		await foreach (var progress in searchProgresses)
		{
			if (progress is ActivitySearchProgress.MatchedActivityActivitySearchProgress progressActivity)
			{
				if (progressActivityCount++ > query.MaxCount)
				{
					break;
				}

				// Drops matches ending at or after MaxEndTime, so a resumed page starts strictly
				// before the previous cut.
				if (query.MaxEndTime != null && progressActivity.Activity.EndTime.DateTime >= query.MaxEndTime)
				{
					continue;
				}
			}

			yield return progress;
		}
	}

	/// <summary>
	/// Runs the step up to three times. After each DBConcurrencyException it reloads the timeline
	/// by key and retries with the fresh copy, and it rethrows the third failure.
	/// </summary>
	private async Task<Timeline> ExecuteWithRetry(Timeline timeline, Func<Timeline, Task<Timeline>> executeAsync, CancellationToken cancellationToken)
	{
		byte concurrencyErrorCount = 0;
		while (true)
		{
			try
			{
				cancellationToken.ThrowIfCancellationRequested();
				return await executeAsync(timeline).ConfigureAwait(false);
			}
			catch (DBConcurrencyException)
			{
				if (++concurrencyErrorCount == 3)
				{
					throw;
				}

				// The reload ignores the caller's token. Cancellation is checked at the top of the
				// next attempt instead.
				timeline = await timelineService.GetTimelineAsync(timeline.TimelineKey, CancellationToken.None).ConfigureAwait(false) ?? throw new InvalidOperationException($"Timeline {timeline.TimelineKey} not found!");
			}
		}
	}

	/// <summary>
	/// Reads the current settings snapshot on every call, so changes apply to the next operation.
	/// </summary>
	private DayStartShift GetDayStartShift()
	{
		return globalAppSettings.GetSnapshot().GetDayStartShift();
	}
}
