/*
 * Answers a view-level UI request for productivity over a date range, grouped into time buckets.
 * The handler passes the whole request to ProductivityRequestSourceDataReader, which fetches the
 * source data. It reads the first day of the week from a settings snapshot and turns the
 * DaysOfWeek string into a set. ProductivityByTimeRowFactory then groups the fetched times into
 * rows, and each row is mapped to a UI model.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Productivity;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests
{
    [UiRequest(UiRequestAccess.View)]
    public record GetProductivityByTimeRequest(DateOnly From, DateOnly To, string[] UserIds, int? TeamId, int GroupByTime, string DaysOfWeek, string HoursOfDay)
        : IRequest<GetProductivityByTimeResponse>, IProductivityRequest;

    public record GetProductivityByTimeResponse(ProductivityByTimeRowModel[] Rows);

    public class GetProductivityByTimeRequestHandler : IRequestHandler<GetProductivityByTimeRequest, GetProductivityByTimeResponse>
    {
        private readonly ProductivityRequestSourceDataReader _sourceDataReader;
        private readonly GlobalAppSettings _appSettings;

        public GetProductivityByTimeRequestHandler(ProductivityRequestSourceDataReader sourceDataReader, GlobalAppSettings appSettings)
        {
            _sourceDataReader = sourceDataReader;
            _appSettings = appSettings;
        }

        public async Task<GetProductivityByTimeResponse> Handle(GetProductivityByTimeRequest request, CancellationToken cancellationToken)
        {
            // The snapshot is taken before the await, so the first-day-of-week value comes from
            // the settings as they were when the request began.
            var appSettingsSnapshot = _appSettings.GetSnapshot();

            var data = await _sourceDataReader.GetAsync(request, cancellationToken).ConfigureAwait(false);
            var from = request.From;
            var to = request.To;
            // The plain integer cast does no range check, so a value outside the enum reaches the
            // row factory as it is.
            var groupByTime = (GroupByTime)request.GroupByTime;
            var firstDayOfWeek = appSettingsSnapshot.GetGeneralFirstDayOfWeek();
            var daysOfWeekArray = AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek);
            // When parsing yields null, the null-conditional leaves daysOfWeek null, and the
            // factory receives null instead of a set.
            var daysOfWeek = daysOfWeekArray?.ToHashSet();

            var rows = ProductivityByTimeRowFactory.CreateProductivityByTimeRows(data.Times, from, to, groupByTime, firstDayOfWeek, daysOfWeek);

            // Rows are mapped one by one through ProductivityByTimeRowModel.Create, keeping the
            // order the factory produced.
            return new(rows.Select(ProductivityByTimeRowModel.Create).ToArray());
        }
    }
}
