/*
 * Returns one day of productivity or category activity for a single timeline, shaped as a timeline
 * details model. The handler passes the timeline key and date to the model reader, which does all
 * the work. The reader splits the key into a device environment id and a group kind, and builds a
 * one-day window from the configured day-start shift. It then reads the grouped activities in that
 * window and turns them into distinct groups plus activities, each clipped to the window and
 * sorted by start.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Productivity;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using System.Threading;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity
{
    public class GetProductivityAndCategoriesActivitiesRequestHandler : IRequestHandler<GetProductivityAndCategoriesActivitiesRequest, GetProductivityAndCategoriesActivitiesResponse>
    {
        private readonly ProductivityAndCategoriesActivityModelReader _activityReader;

        public GetProductivityAndCategoriesActivitiesRequestHandler(
            ProductivityAndCategoriesActivityModelReader activityReader)
        {
            _activityReader = activityReader;
        }

        public async Task<GetProductivityAndCategoriesActivitiesResponse> Handle(GetProductivityAndCategoriesActivitiesRequest request, CancellationToken cancellationToken)
        {
            // The handler adds no logic of its own, so the response is exactly what the reader
            // builds for this key and date.
            var dateDetailsModel = await _activityReader.GetActivitiesAsync(request.TimelineKey, request.Date, cancellationToken);
            return new GetProductivityAndCategoriesActivitiesResponse(dateDetailsModel);
        }
    }
}

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity
{
    using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
    using Oblatix.CyveTor.Shared.Helpers;

    public class ProductivityAndCategoriesActivityModelReader
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly ProductivityAndCategoriesActivityReader _activityReader;

        public ProductivityAndCategoriesActivityModelReader(
            GlobalAppSettings appSettings,
            ProductivityAndCategoriesActivityReader activityReader)
        {
            _appSettings = appSettings;
            _activityReader = activityReader;
        }

        public async Task<TimelineDetailsModel> GetActivitiesAsync(string timelineKey, DateOnly date, CancellationToken cancellationToken = default)
        {
            var (deviceEnvironmentId, groupKind) = ProductivityAndCategoriesTimelineKeyFormatter.Parse(timelineKey);

            // The day starts at the shifted day start rather than at midnight, and the window is
            // always exactly one day long.
            var fromTime = date.RealDayStartTime(_appSettings.GetSnapshot().GetDayStartShift());
            var toTime = fromTime.AddDays(1);
            // ToArrayAsync reads the whole async stream into memory before anything is checked, so
            // large days are held entirely in memory.
            var groupedActivities = (await _activityReader
                .GetActivitiesAsync(deviceEnvironmentId, groupKind, fromTime, toTime, cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false))
                .ToArray();

            // With no activities, groups and activities come back as null, not as empty arrays, so
            // callers must handle null.
            if (!groupedActivities.Any())
            {
                return new TimelineDetailsModel(timelineKey, null, null, false, true, null, false, null, null);
            }

            // A single factory instance is shared by every activity created in this call.
            var calculatedActivityIdFactory = new CalculatedActivityIdFactory();
            // DistinctBy keeps the first occurrence of each group id, so that entry's name and
            // color win; the id is sent as a string.
            var groups = groupedActivities.Select(a => a.Group).DistinctBy(a => a.Id)
                .Select(g => new TimelineGroupModel(null, g.Id.ToString(), g.Name, null, g.Color, null, null)).ToArray();
            // Activities crossing the window edge are clamped for display only. A run from 23:00
            // the previous day to 01:00, with the window starting at 00:00, shows as 00:00–01:00,
            // while the wrapped activity keeps its real times.
            var activities = groupedActivities
                .Select(a => TimelineActivityModel.Create(
                    activity: new ActivityReportActivity { GroupId = a.Group.Id, Name = a.Group.Name, StartTime = a.StartTime, EndTime = a.EndTime },
                    minDateTimeOffset: a.StartTime < fromTime ? fromTime : a.StartTime,
                    maxDateTimeOffset: a.EndTime > toTime ? toTime : a.EndTime,
                    untrackedTime: false,
                    icon: null,
                    translation: null,
                    calculatedActivityIdFactory: calculatedActivityIdFactory))
                .OrderBy(a => a.StartTime).ToArray();

            return new TimelineDetailsModel(timelineKey, null, null, false, true, null, false, groups, activities);
        }
    }
}
