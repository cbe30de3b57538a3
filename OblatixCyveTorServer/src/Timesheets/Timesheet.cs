/*
 * Holds a saved timesheet's settings, with totals, rounding and the range type kept as numbers and
 * strings. Create builds a new one from the UI's TotalTypeModel and leaves UpdatedUtcTime at its
 * default. The With methods copy a timesheet with another owner or id and keep everything else.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

namespace Oblatix.CyveTor.Shared.Timesheets;

/// <summary>
/// A timesheet a user saved to open again: its range, whose data, columns (ids joined by commas),
/// totals (TotalType number), rounding (RoundingOption number) and filter. Timestamp grows with
/// each save.
/// </summary>
public record Timesheet(
    int TimesheetId,
    int OwnerId,
    long Timestamp,
    DateTime UpdatedUtcTime,
    DateOnly? From,
    DateOnly? To,
    string Name,
    string? NameTranslationKey,
    string? UserType,
    string? DataFrom,
    string[]? DataFromIds,
    string? SourceName,
    int TotalBy,
    string GroupBy,
    bool IncludeFirstLastOccurrence,
    bool IncludeNotes,
    bool EnableRounding,
    bool NeverRoundToZero,
    int RoundAccuracy,
    int RoundType,
    string? Filter,
    bool OnlyBillable,
    string? DateRangeType,
    bool HideZeroResultColumns,
    bool UseDecimalFormat,
    bool IncludeNotRounded)
{
    public static Timesheet Create(int timesheetId, int ownerId, long timestamp, DateOnly? from, DateOnly? to, string name, string? nameTranslationKey, string? userType,
        string? dataFrom, string[]? dataFromIds, string? sourceName, TotalTypeModel totalBy, string groupBy, bool includeFirstLastOccurrence, bool includeNotes,
        bool enableRounding, bool neverRoundToZero, int roundAccuracy, int roundType, string? filter, bool onlyBillable, string? dateRangeType,
        bool hideZeroResultColumns, bool useDecimalFormat, bool includeNotRounded) =>
        new(timesheetId, ownerId, timestamp, default, from, to, name, nameTranslationKey, userType, dataFrom, dataFromIds, sourceName, (int)totalBy, groupBy,
            includeFirstLastOccurrence, includeNotes, enableRounding, neverRoundToZero, roundAccuracy, roundType, filter, onlyBillable, dateRangeType,
            hideZeroResultColumns, useDecimalFormat, includeNotRounded);

    /// <summary>
    /// Only OwnerId changes; the id and timestamp stay, so a save overwrites the document with that
    /// id.
    /// </summary>
    public Timesheet WithOwnerId(int ownerId) => this with { OwnerId = ownerId };

    /// <summary>
    /// An id of 0 here makes TimesheetDatabase.SaveAsync give the timesheet the next free id.
    /// </summary>
    public Timesheet WithTimesheetAndOwnerId(int timesheetId, int ownerId) => this with { TimesheetId = timesheetId, OwnerId = ownerId };
}
