/*
 * Maps a stored timesheet to the model the UI shows, turning its stored numbers and comma-joined
 * column list back into the UI enums through the timesheet model extensions.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

/// <summary>
/// A saved timesheet as the UI shows it.
/// </summary>
public record SavedTimesheetModel(
    int TimesheetId,
    int OwnerId,
    string Timestamp,
    DateTime UpdatedUtcTime,
    DateOnly? From,
    DateOnly? To,
    string Name,
    string? NameTranslationKey,
    string? UserType,
    string? DataFrom,
    string[]? DataFromIds,
    string? SourceName,
    TotalTypeModel TotalBy,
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
    string? DateRangeType,
    bool HideZeroResultColumns,
    bool UseDecimalFormat)
{
    /// <summary>
    /// The timestamp is passed on as text. GroupBy is split on commas and each piece is parsed as a
    /// column name or number, so "0,7" gives AllTags and Days, while an empty GroupBy or an unknown
    /// piece throws. TotalBy and RoundType are plain casts, so a stored number outside the enum
    /// gives an unnamed value without an error.
    /// </summary>
    public static SavedTimesheetModel Create(Timesheets.Timesheet timesheet) => new(timesheet.TimesheetId, timesheet.OwnerId, timesheet.Timestamp.ToString(), timesheet.UpdatedUtcTime,
        timesheet.From, timesheet.To, timesheet.Name, timesheet.NameTranslationKey, timesheet.UserType, timesheet.DataFrom, timesheet.DataFromIds, timesheet.SourceName,
        timesheet.TotalBy.FromTotalByIntToModel(), timesheet.GroupBy.Split(",").Select(c => c.FromStringIdToColumnTypeModel()).ToArray(), timesheet.IncludeFirstLastOccurrence,
        timesheet.IncludeNotes, timesheet.EnableRounding, timesheet.NeverRoundToZero, timesheet.IncludeNotRounded, timesheet.RoundAccuracy,
        timesheet.RoundType.FromRoundingIntToModel(), timesheet.Filter, timesheet.OnlyBillable, timesheet.DateRangeType, timesheet.HideZeroResultColumns, timesheet.UseDecimalFormat);
}
