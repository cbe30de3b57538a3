/*
 * Answers a view-level UI request for category time totals split into time buckets. The handler
 * takes one settings snapshot and loads the source data for the request, which carries the
 * translation and the time records. It builds the report categories sorted by name and ranks their
 * ids by total time for the chart. It then groups the times into rows with the row factory and
 * maps categories and rows into response models.
 */
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports.Categories;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

[UiRequest(UiRequestAccess.View)]
public record GetCategoriesByTimeRequest(
    DateOnly From,
    DateOnly To,
    string[] UserIds,
    int? TeamId,
    int GroupByTime,
    string DaysOfWeek,
    string HoursOfDay
) : IRequest<GetCategoriesByTimeResponse>, ICategoriesRequest;

public record GetCategoriesByTimeResponse(
    CategoryModel[] Categories,
    int[] ChartCategoryDisplayOrder,
    CategoriesByTimeRowModel[] Rows
);

public class GetCategoriesByTimeRequestHandler : IRequestHandler<GetCategoriesByTimeRequest, GetCategoriesByTimeResponse>
{
    private readonly CategoriesRequestSourceDataReader _sourceDataReader;
    private readonly GlobalAppSettings _appSettings;

    public GetCategoriesByTimeRequestHandler
    (
        CategoriesRequestSourceDataReader sourceDataReader,
        GlobalAppSettings appSettings
    )
    {
        _sourceDataReader = sourceDataReader;
        _appSettings = appSettings;
    }

    public async Task<GetCategoriesByTimeResponse> Handle(GetCategoriesByTimeRequest request, CancellationToken cancellationToken)
    {
        // The snapshot is read once and reused for both the category list and the first day of the
        // week.
        var appSettings = _appSettings.GetSnapshot();
        var data = await _sourceDataReader.GetAsync(request, cancellationToken).ConfigureAwait(false);
        
        // This name order fixes the order of the Categories array in the response, while the chart
        // uses its own order built on the next line.
        var categories = appSettings.GetReportCategories(data.Translation).OrderBy(c => c.Name).ToArray();
        // Ranks the same category ids by their total time in data.Times, largest first, so the
        // chart order can differ from the alphabetical list.
        var chartCategoryDisplayOrder = categories.Select(c => c.Id).GetOrderByTotalTimeDescending(data.Times).ToArray();
        
        var f = new CategoriesByTimeRowFactory(categories);
        // The integer GroupByTime is cast directly to the enum, and when parsing DaysOfWeek yields
        // null, the null-conditional passes null instead of a day set.
        var rows = f.CreateCategoriesByTimeRows(data.Times, request.From, request.To, (GroupByTime)request.GroupByTime, appSettings.GetGeneralFirstDayOfWeek(), AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek)?.ToHashSet()).ToArray();
        
        return new GetCategoriesByTimeResponse(
            categories.Select(CategoryModel.Create).ToArray(),
            chartCategoryDisplayOrder,
            rows.Select(CategoriesByTimeRowModel.Create).ToArray()
        );
    }
}
