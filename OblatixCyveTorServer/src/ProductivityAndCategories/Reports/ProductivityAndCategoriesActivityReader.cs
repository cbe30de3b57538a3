/*
 * Streams the activities of Application timelines as coloured groups for productivity or
 * categories timelines. The public methods only choose the timeline filter (a device's environment
 * id or a user id) and the group type. ReadAsync resolves the permitted timelines and loads the
 * assignment lookup, translation and settings once. It then reads the activities and maps each one
 * through TGroup.Create, dropping those that get no group.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

/// <summary>
/// The activities of the Application timelines of a device or a user (those the current user may
/// see) that overlap fromTime..toTime (clock times of the server's time zone), each in the group
/// its application's assignment for the timeline's owner puts it in; the others left out.
/// </summary>
public class ProductivityAndCategoriesActivityReader(TimelineFilterFactory timelineFilterFactory, ITimelineService timelineService, IActivityReader activityReader,
    UserAssignmentsReader userAssignmentsReader, TranslationCache translationCache, GlobalAppSettings appSettings)
{
    /// <summary>
    /// groupKind "CyveTor/Productivity" groups by productivity type, "CyveTor/Categories" by category.
    /// </summary>
    public IAsyncEnumerable<IProductivityAndCategoriesActivity> GetActivitiesAsync(string deviceEnvironmentId, string groupKind, DateTime fromTime, DateTime toTime,
        CancellationToken cancellationToken = default) => groupKind switch
    {
        "CyveTor/Productivity" => ReadAsync<ProductivityGroup>(new TimelineFilter(null, null, deviceEnvironmentId), fromTime, toTime, cancellationToken),
        "CyveTor/Categories" => ReadAsync<CategoryGroup>(new TimelineFilter(null, null, deviceEnvironmentId), fromTime, toTime, cancellationToken),
        _ => throw new ValidationException($"Invalid group kind: {groupKind}")
    };

    /// <summary>
    /// Here the caller picks the group type, so any IProductivityAndCategoriesGroup type works, not
    /// only the two kind strings.
    /// </summary>
    public IAsyncEnumerable<IProductivityAndCategoriesActivity> GetActivitiesAsync<TGroup>(int userId, DateTime fromTime, DateTime toTime, CancellationToken cancellationToken = default)
        where TGroup : IProductivityAndCategoriesGroup<TGroup> =>
        ReadAsync<TGroup>(new TimelineFilter(null, userId, null), fromTime, toTime, cancellationToken);

    private async IAsyncEnumerable<IProductivityAndCategoriesActivity> ReadAsync<TGroup>(TimelineFilter filter, DateTime fromTime, DateTime toTime,
        [EnumeratorCancellation] CancellationToken cancellationToken)
        where TGroup : IProductivityAndCategoriesGroup<TGroup>
    {
        // Narrows the requested filter to the timelines the current user may view under
        // ViewAnyTimeline.
        var timelineFilter = await timelineFilterFactory.CreateAsync(Operation.ViewAnyTimeline, new HashSet<TimelineFilter> { filter }, true, cancellationToken).ConfigureAwait(false);
        // Timelines are compared by schema type name, so tag and other timelines are dropped
        // before any activity is read.
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(t => t.Schema.Type.Name == ChangeLogSchemas.Application.Type.Name && timelineFilter(t)).Select(t => t.TimelineKey).ToArray();
        // The lookup is built once per call, so each activity's lookup below works on in-memory
        // data.
        var getAssignment = await userAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        var snapshot = appSettings.GetSnapshot();
        // Only activities of the kept timeline keys within fromTime..toTime are requested.
        await foreach (var activity in activityReader.GetAsync(new GetActivitiesQuery.General(timelineKeys, fromTime, toTime), cancellationToken).ConfigureAwait(false))
        {
            // The assignment is looked up for the timeline's owner, with a missing application
            // name passed as an empty string. An activity is skipped when it has no assignment or
            // when Create returns null, as it does for Ignore.
            if (getAssignment(activity.Timeline.OwnerId, activity.Name ?? "") is { } assignment && TGroup.Create(assignment, translation, snapshot) is { } group)
            {
                // Only the DateTime parts of the start and end are kept.
                yield return new ProductivityAndCategoriesActivity(group, activity.StartTime.DateTime, activity.EndTime.DateTime);
            }
        }
    }

    private record ProductivityAndCategoriesActivity(IProductivityAndCategoriesGroup Group, DateTime StartTime, DateTime EndTime) : IProductivityAndCategoriesActivity;
}
