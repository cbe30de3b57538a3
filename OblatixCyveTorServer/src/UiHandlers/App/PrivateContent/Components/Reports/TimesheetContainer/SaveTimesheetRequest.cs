using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

/// <summary>
/// Saves the current user's timesheet settings under a name, replacing the user's timesheet of
/// that name. TotalBy is the number of the total period.
/// </summary>
[UiRequest(UiRequestAccess.Modify)]
public record SaveTimesheetRequest(
    string TimesheetName,
    DateOnly? From,
    DateOnly? To,
    string? DataFrom,
    string[] DataFromIds,
    string? SourceName,
    int TotalBy,
    ColumnTypeModel[] GroupBy,
    bool IncludeFirstLastOccurrence,
    bool IncludeNotes,
    bool EnableRounding,
    bool NeverRoundToZero,
    bool IncludeNotRounded,
    int RoundAccuracy,
    RoundingOptionModel RoundType,
    string? Filter,
    bool OnlyBillable,
    bool UseDecimalFormat) : IRequest<SaveTimesheetResponse>;

public record SaveTimesheetResponse(SavedTimesheetModel Timesheet);
