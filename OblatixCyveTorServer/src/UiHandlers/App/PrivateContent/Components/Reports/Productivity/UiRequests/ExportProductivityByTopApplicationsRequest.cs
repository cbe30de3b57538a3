/*
 * Carries the parameters for exporting productivity totals per application: date range, user or
 * team scope, day and hour filters, a text filter, the selected productivity types and an export
 * format.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using System.Text.Json.Serialization;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// ExportType arrives as a plain int and DaysOfWeek as a string; the handler casts the first to the
/// ExportType enum and parses the second.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record ExportProductivityByTopApplicationsRequest(
    DateOnly From,
    DateOnly To,
    string[] UserIds,
    int? TeamId,
    string DaysOfWeek,
    string HoursOfDay,
    int StartAt,
    string? Filter,
    ProductivityTypeModel[] ProductivityTypes,
    int ExportType
) : IRequest<FileStreamResponse>;
