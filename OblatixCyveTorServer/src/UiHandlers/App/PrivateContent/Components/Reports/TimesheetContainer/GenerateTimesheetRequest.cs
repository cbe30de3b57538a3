using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

/// <summary>
/// A timesheet (the client's today when From or To is not given) of the team's or users' tag
/// timelines (the current user's readable ones when neither is given), grouped by the columns.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GenerateTimesheetRequest(
    DateOnly? From,
    DateOnly? To,
    int? TeamId,
    string[]? UserIds,
    ColumnTypeModel[] GroupBy,
    TotalTypeModel TotalBy,
    bool IncludeFirstLastOccurrence,
    bool IncludeNotes,
    bool EnableRounding,
    long RoundAccuracyInSeconds,
    RoundingOptionModel RoundType,
    bool NeverRoundToZero,
    bool IncludeNotRounded,
    string Filter,
    bool OnlyBillable) : IRequest<GenerateTimesheetResponse>;

/// <summary>
/// The timesheet; null when no time matches.
/// </summary>
public record GenerateTimesheetResponse(TimesheetReportModel? Timesheet);

public record TimesheetReportModel(TimesheetReportHeaderModel[] Headers, TimeSheetRowModel[]? Rows);

public record TimesheetReportHeaderModel(string Type, string? Value);

public record TimeSheetRowModel(string[] Cells);
