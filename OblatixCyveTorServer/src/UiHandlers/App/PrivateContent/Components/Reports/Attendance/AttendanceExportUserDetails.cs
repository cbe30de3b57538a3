/*
 * Exports per-user attendance details, including overtime, as a downloadable file. The handler
 * parses the requested export type, builds the export query from the request's date range, team,
 * users, grouping, day and hour filters and attendance filter, and adds the client's current date
 * and the calling user's id. It then passes the query, with export settings from an app settings
 * snapshot, to the file export service, which returns the file stream.
 */
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Client;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.File;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

/// <summary>
/// Authenticated access is required before the export runs.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record AttendanceExportUserDetailsRequest(
    DateOnly From,
    DateOnly To,
    int? TeamId,
    string[] UserIds,
    int GroupBy,
    string? DaysOfWeek,
    string? HoursOfDay,
    string? AttendanceFilter,
    string? ExportType)
    : IRequest<FileStreamResponse>;

/// <summary>
/// Dependencies arrive through the primary constructor. The client context supplies the date used
/// as today, and the user accessor supplies the id of the user requesting the export.
/// </summary>
public class AttendanceExportUserDetailsRequestHandler(
    AttendanceService attendanceControllerService,
    GlobalAppSettings appSettings,
    FileDataExportService fileDataExportService,
    IUserAccessor userAccessor,
    IClientContextAccessor clientContextAccessor)
    : IRequestHandler<AttendanceExportUserDetailsRequest, FileStreamResponse>
{
    /// <summary>
    /// GroupBy arrives as an int and is cast directly to GroupByUnit. The DaysOfWeek and HoursOfDay
    /// strings are parsed by AnalyticsService before being passed to the query.
    /// </summary>
    public async Task<FileStreamResponse> Handle(AttendanceExportUserDetailsRequest request, CancellationToken cancellationToken)
    {
        // ExportType is parsed case-insensitively; a null or unknown value throws instead of
        // falling back to a default format.
        var exportType = Enum.Parse<ExportType>(request.ExportType, ignoreCase: true);
        // The query is built here but consumed by the export service, which streams it into the
        // chosen file format.
        var csvQuery = attendanceControllerService.GetExportTableWithOvertimeDetailsForUsersAsync(
            from: request.From,
            to: request.To,
            teamId: request.TeamId,
            userIds: request.UserIds,
            groupBy: (GroupByUnit)request.GroupBy,
            daysOfWeek: AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek),
            hoursOfDay: AnalyticsService.ParseHoursOfDays(request.HoursOfDay),
            attendanceFilter: request.AttendanceFilter,
            today: clientContextAccessor.Context.Time.ToDateOnly(),
            currentUserId: userAccessor.User.UserId,
            cancellationToken);
        // Export settings are read through GetSnapshot on every call. ConfigureAwait(false) lets
        // the continuation run without the captured context.
        return await fileDataExportService.GetExportFileAsync(csvQuery, exportType, appSettings.GetSnapshot().GetExportSettings(), cancellationToken).ConfigureAwait(false);
    }
}
