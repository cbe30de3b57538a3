/*
 * Builds a one-year leave chart for the personal view. The factory turns the leaves read for that
 * year into header counts and day items. Then an item is added for each weekend day and work-free
 * day in the year, so the chart can mark days off. Work-free and additional work days from the
 * settings are cut down to the year before use.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

[UiRequest(UiRequestAccess.View)]
public record GetPersonalLeaveChartRequest(int Year) : IRequest<GetPersonalLeaveChartResponse>;

public record GetPersonalLeaveChartResponse(LeaveChartHeaderItem[] HeaderItems, LeaveChartModelItem[] Items);

public class GetPersonalLeaveChartRequestHandler : IRequestHandler<GetPersonalLeaveChartRequest, GetPersonalLeaveChartResponse>
{
    private readonly LeaveService _leaveService;
    private readonly GlobalAppSettings _appSettings;
    private readonly RangeServiceProvider _rangeServiceProvider;

    public GetPersonalLeaveChartRequestHandler(
        LeaveService leaveService,
        GlobalAppSettings appSettings,
        RangeServiceProvider rangeServiceProvider)
    {
        _leaveService = leaveService;
        _appSettings = appSettings;
        _rangeServiceProvider = rangeServiceProvider;
    }

    public async Task<GetPersonalLeaveChartResponse> Handle(GetPersonalLeaveChartRequest request, CancellationToken cancellationToken)
    {
        // A Year of 0 means the current UTC calendar year, running from the first to the last day
        // of that year.
        var from = new DateOnly(request.Year == 0 ? DateTime.UtcNow.Year : request.Year, 1, 1);
        var to = new DateOnly(request.Year == 0 ? DateTime.UtcNow.Year : request.Year, 12, 31);
        var rangeService = _rangeServiceProvider.Create();

        var leavesBefore = await _leaveService.GetWithUserAsync(request.Year, false, cancellationToken).ConfigureAwait(false);

        var appSettings = _appSettings.GetSnapshot();
        // Only settings entries whose date lies inside the chart year are kept, with both ends
        // included.
        var workFreeDays = appSettings.GetWorkFreeDays().Where(x => from <= x.Key && x.Key <= to).ToDictionary();
        var additionalWorkDays = appSettings.GetAdditionalWorkDays().Where(x => from <= x.Key && x.Key <= to).ToDictionary();

        var model = GetPersonalLeaveChartResponseFactory.Create(leavesBefore, rangeService, from, to, workFreeDays, additionalWorkDays);
        var weekendsAndWorkFreeDays = GetWeekendsAndWorkFreeDays(from, to);
        // The response record is copied with the weekend and work-free items added after the
        // factory's items.
        model = model with { Items = model.Items.Concat(weekendsAndWorkFreeDays).ToArray() };
        return model;
    }

    /// <summary>
    /// Union removes dates that are both a weekend and a work-free day, so each such date gives one
    /// item. Every item passes the two settings dictionaries and the date's weekend flag to
    /// DayWorkTypeInfoModel.Create, and the result is converted to the view model.
    /// </summary>
    private LeaveChartModelItem[] GetWeekendsAndWorkFreeDays(DateOnly from, DateOnly to)
    {
        var rangeService = _rangeServiceProvider.Create();
        var weekendDays = rangeService.GetWeekendDays(from, to);
        var appSettings = _appSettings.GetSnapshot();
        var workFreeDays = appSettings.GetWorkFreeDays().Where(x => from <= x.Key && x.Key <= to).ToDictionary();
        var additionalWorkDays = appSettings.GetAdditionalWorkDays().Where(x => from <= x.Key && x.Key <= to).ToDictionary();
        return weekendDays.Union(workFreeDays.Keys)
            .Select(x => new LeaveChartModelItem(
                x, DayWorkTypeInfoViewModel.CreateFromModel(DayWorkTypeInfoModel.Create(x, workFreeDays, additionalWorkDays, x.IsWeekend()))))
            .ToArray();
    }
}
