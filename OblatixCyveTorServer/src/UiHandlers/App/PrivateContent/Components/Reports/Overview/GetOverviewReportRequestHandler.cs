/*
 * Builds the overview report for a team or a set of users on one day. The day comes from the
 * request, or else from the client's local clock. Work summaries are read once, from the earlier
 * of the week start and month start up to that day, so both the weekly and monthly figures come
 * from a single read. These are merged with last active times, required-presence and
 * expected-hours settings, running stopwatches and translations in OverviewUserModel.Create. The
 * rows are then returned sorted by display name.
 */
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Client;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Overview;

public class GetOverviewReportRequestHandler : IRequestHandler<GetOverviewReportRequest, GetOverviewReportResponse>
{
    private readonly AnalyticsService _analyticsService;
    private readonly LastActiveTimeReport _lastActiveTimeReport;
    private readonly ClientStateContainer _clientStateContainer;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly TimelineFilterFactory _timelineFilterFactory;
    private readonly DayWorkSummaryReader _dayWorkSummaryReader;
    private readonly IUserDatabase _userDatabase;
    private readonly TranslationCache _translationCache;
    private readonly IClientContextAccessor _clientContextAccessor;
    private readonly TimeProvider _timeProvider;

    public GetOverviewReportRequestHandler(
        AnalyticsService analyticsService,
        LastActiveTimeReport lastActiveTimeReport,
        ClientStateContainer clientStateContainer,
        GlobalAppSettings globalAppSettings,
        TimelineFilterFactory timelineFilterFactory,
        DayWorkSummaryReader dayWorkSummaryReader,
        IUserDatabase userDatabase,
        TranslationCache translationCache,
        IClientContextAccessor clientContextAccessor,
        TimeProvider timeProvider
    )
    {
        _analyticsService = analyticsService;
        _lastActiveTimeReport = lastActiveTimeReport;
        _clientStateContainer = clientStateContainer;
        _globalAppSettings = globalAppSettings;
        _timelineFilterFactory = timelineFilterFactory;
        _dayWorkSummaryReader = dayWorkSummaryReader;
        _userDatabase = userDatabase;
        _translationCache = translationCache;
        _clientContextAccessor = clientContextAccessor;
        _timeProvider = timeProvider;
    }

    public async Task<GetOverviewReportResponse> Handle(GetOverviewReportRequest request, CancellationToken cancellationToken)
    {
        // The client's clock, not the server's, decides what "today" is, so users in other time
        // zones get their own current day by default.
        var clientNow = _clientContextAccessor.Context.Time.DateTime;
        var date = DateOnly.FromDateTime(clientNow);
        var dayDate = request.DayDate ?? date;

        var appSettings = _globalAppSettings.GetSnapshot();
        var firstDayOfWeek = appSettings.GetGeneralFirstDayOfWeek();
        // The week start depends on the configured first day of the week, so the weekly range
        // follows the general settings.
        var weekStart = dayDate.WeekStart(firstDayOfWeek);
        var monthStart = dayDate.MonthStart();

        // On the 3rd of a month, when the week began in the previous month, the week start is
        // earlier and becomes the query start. On the 20th, the month start is earlier. Either
        // way, one range covers both periods.
        var queryStartDate = weekStart < monthStart ? weekStart : monthStart;

        var lastActiveTimeGroupTypes = _analyticsService.GetActiveTimeReportGroupTypes();
        // The report query is scoped to the requested team and users, so the last active times
        // cover the same people as the summaries.
        var reportQuery = await _analyticsService.CreateReportQueryAsync(lastActiveTimeGroupTypes, request.TeamId, request.UserIds, cancellationToken);

        var lastActiveTimeQuery = _analyticsService.CreateGetLastActiveTimeQuery(GroupByUnit.Day, reportQuery);
        var lastActiveTime = await _lastActiveTimeReport.GetAsync(lastActiveTimeQuery, cancellationToken);

        var expectedPresenceByUser = CustomWorkTimeSettingsHelper.GetExpectedPresenceByUser(appSettings);
        var expectedWorkHoursByUser = CustomWorkTimeSettingsHelper.GetExpectedWorkHoursByUser(appSettings);
        var requiredPresence = appSettings.GetWorkTimeRequiredPresence();

        // Users are keyed by UserId. ToDictionary throws if two users share an id.
        var users = (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(u => u.UserId);

        // The filter is built for the ViewReports operation, so the summaries only hold timelines
        // that this operation's filter lets through.
        var query = DayWorkSummaryQuery.GroupByUser(queryStartDate, dayDate) with
        {
            Filter = await _timelineFilterFactory.CreateAsync(Operation.ViewReports, TimelineFilterUiFactory.CreateTimelineFilters(request.TeamId, request.UserIds), cancellationToken: cancellationToken)
        };

        // Each summary key is swapped for its user object. A key with no matching user throws
        // KeyNotFoundException.
        var userSummaries = (await _dayWorkSummaryReader.GetAsync(query, cancellationToken)).ToDictionary(kv => users[kv.Key], kv => kv.Value);

        // UTC now goes in alongside the client-local time, so the model receives both clocks.
        var now = _timeProvider.GetUtcDateTimeNow(DateTimeKind.Utc);

        var userModels = OverviewUserModel.Create(
            dayDate,
            clientNow,
            now,
            weekStart,
            monthStart,
            lastActiveTime,
            requiredPresence.Enabled,
            requiredPresence.StartTimeOfDay,
            appSettings.GetWorkTimeExpectedWorkHours().Hours,
            _clientStateContainer.GetAll().Where(c => c.StopwatchState != null).ToArray(),
            expectedPresenceByUser,
            expectedWorkHoursByUser,
            userSummaries,
            await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken)
        );

        // Rows are sorted by display name, using the default string comparer.
        return new GetOverviewReportResponse(userModels.OrderBy(u => u.UserDisplayName).ToArray());
    }
}

/// <summary>
/// Positional record with a stopwatch's tags, whole-number duration, notes and color.
/// </summary>
public record StopwatchModel(
    string Tags,
    int Duration,
    string Notes,
    string Color
);
