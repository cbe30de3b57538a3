/*
 * Saves a timesheet setup for the signed-in user and returns the stored record. It loads the
 * user's timesheets and builds a Timesheet from the request. If one of them has the same name, the
 * new one is saved under that timesheet's id; otherwise it is saved as a new record. Name
 * therefore acts as the key for each owner.
 */
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timesheets;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Timesheet.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

public class SaveTimesheetRequestHandler : IRequestHandler<SaveTimesheetRequest, SaveTimesheetResponse>
{
    private readonly TimesheetDatabase _timesheetDatabase;
    private readonly IUserAccessor _userAccessor;

    public SaveTimesheetRequestHandler(TimesheetDatabase timesheetDatabase, IUserAccessor userAccessor)
    {
        _timesheetDatabase = timesheetDatabase;
        _userAccessor = userAccessor;
    }

    /// <summary>
    /// Owner and timesheet ids are set only just before saving, through WithOwnerId or
    /// WithTimesheetAndOwnerId. The response is built from the record that SaveAsync returns, not
    /// from the request.
    /// </summary>
    public async Task<SaveTimesheetResponse> Handle(SaveTimesheetRequest request, CancellationToken cancellationToken)
    {
        // The user's timesheets are loaded first so the name match below can choose between insert
        // and overwrite.
        var timesheets = await _timesheetDatabase.GetAllByOwnerIdAsync(_userAccessor.User.UserId, cancellationToken);

        // Ids that are empty or only whitespace are removed. If none are left, null is stored
        // instead of an empty array. For example, ["", " ", "7"] gives ["7"], and [" "] gives
        // null.
        var dataFromIds = request.DataFromIds.Any(id => !string.IsNullOrEmpty(id.Trim()))
            ? request.DataFromIds.Where(id => !string.IsNullOrEmpty(id.Trim())).ToArray()
            : null;

        // Id, owner, timestamp, name translation key, user type, date range type and the
        // hide-zero-columns flag are left at their defaults. The selected group-by columns are
        // joined into one comma-separated string of ids, and the response turns that string back
        // into column models by splitting on commas.
        var timesheetToSave = Timesheet.Create(
            timesheetId: default,
            ownerId: default,
            timestamp: default,
            from: request.From,
            to: request.To,
            name: request.TimesheetName,
            nameTranslationKey: default,
            userType: default,
            dataFrom: request.DataFrom,
            dataFromIds: dataFromIds,
            sourceName: request.SourceName,
            totalBy: request.TotalBy.FromTotalByIntToModel(),
            groupBy: string.Join(',', request.GroupBy.Select(g => g.FromColumnTypeModelToId())),
            includeFirstLastOccurrence: request.IncludeFirstLastOccurrence,
            includeNotes: request.IncludeNotes,
            enableRounding: request.EnableRounding,
            neverRoundToZero: request.NeverRoundToZero,
            roundAccuracy: request.RoundAccuracy,
            roundType: request.RoundType.FromRoundingModelToInt(),
            filter: request.Filter,
            onlyBillable: request.OnlyBillable,
            dateRangeType: default,
            hideZeroResultColumns: default,
            useDecimalFormat: request.UseDecimalFormat,
            includeNotRounded: request.IncludeNotRounded
        );

        // The match uses string equality, so it is case-sensitive. SingleOrDefault throws if the
        // user has two timesheets with the same name, so names must be unique for each owner.
        var handledTimesheet = timesheets.SingleOrDefault(t => t.Name == timesheetToSave.Name);

        var savedTimesheet = handledTimesheet == null
            ? await _timesheetDatabase.SaveAsync(timesheetToSave.WithOwnerId(_userAccessor.User.UserId), cancellationToken)
            : await _timesheetDatabase.SaveAsync(timesheetToSave.WithTimesheetAndOwnerId(handledTimesheet.TimesheetId, _userAccessor.User.UserId), cancellationToken);

        // Fields are read from savedTimesheet, so values set during the save, such as the id,
        // Timestamp and UpdatedUtcTime, reach the caller.
        return new SaveTimesheetResponse
        (
            new SavedTimesheetModel
            (
                TimesheetId: savedTimesheet.TimesheetId,
                OwnerId: savedTimesheet.OwnerId,
                Timestamp: savedTimesheet.Timestamp.ToString(),
                UpdatedUtcTime: savedTimesheet.UpdatedUtcTime,
                From: savedTimesheet.From,
                To: savedTimesheet.To,
                Name: savedTimesheet.Name,
                NameTranslationKey: savedTimesheet.NameTranslationKey,
                UserType: savedTimesheet.UserType,
                DataFrom: savedTimesheet.DataFrom,
                DataFromIds: savedTimesheet.DataFromIds,
                SourceName: savedTimesheet.SourceName,
                TotalBy: savedTimesheet.TotalBy.FromTotalByIntToModel(),
                GroupBy: savedTimesheet.GroupBy.Split(",").Select(c => c.FromStringIdToColumnTypeModel()).ToArray(),
                IncludeFirstLastOccurrence: savedTimesheet.IncludeFirstLastOccurrence,
                IncludeNotes: savedTimesheet.IncludeNotes,
                EnableRounding: savedTimesheet.EnableRounding,
                NeverRoundToZero: savedTimesheet.NeverRoundToZero,
                IncludeNotRounded: savedTimesheet.IncludeNotRounded,
                RoundAccuracy: savedTimesheet.RoundAccuracy,
                RoundType: savedTimesheet.RoundType.FromRoundingIntToModel(),
                Filter: savedTimesheet.Filter,
                OnlyBillable: savedTimesheet.OnlyBillable,
                DateRangeType: savedTimesheet.DateRangeType,
                HideZeroResultColumns: savedTimesheet.HideZeroResultColumns,
                UseDecimalFormat: savedTimesheet.UseDecimalFormat
            )
        );
    }
}
