/*
 * Turns leaves into per-day chart rows plus per-leave-type header totals for the personal leave
 * chart. Create expands each leave into dated entries within fromDate..toDate through
 * LeavesByDate, which uses the work-free-day and extra-work-day maps to classify each day. It then
 * groups those entries once by date for the rows and once by leave type for the header, and
 * GetLeaveTypesWithUsers builds the per-type cells inside one date row.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;
using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave;

/// <summary>
/// Creates a <see cref="GetPersonalLeaveChartResponse" /> instance.
/// </summary>
public static class GetPersonalLeaveChartResponseFactory
{
    /// <summary>
    /// Creates chart response model.
    /// </summary>
    public static GetPersonalLeaveChartResponse Create(LeaveWithUser[] leaves, RangeService rangeService,
        DateOnly fromDate, DateOnly toDate, IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays, IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays)
    {
        // Each leave yields zero or more dated entries, so a three-day leave inside the range adds
        // three; this flat array feeds both groupings below.
        var allLeaves = leaves.SelectMany(x => LeavesByDate.CreateFromResult(x, rangeService, fromDate, toDate, workFreeDays, additionalWorkDays)).ToArray();
        var dates = allLeaves.GroupBy(x => x.Date).ToArray();
        var leaveTypes = allLeaves.GroupBy(x => x.Type).ToArray();

        var items = new List<LeaveChartModelItem>();

        foreach (var date in dates)
        {
            // Day type, its name and approval status are read from the first entry only, so all
            // entries on one date are treated as sharing them.
            var oneDate = date.First();

            items.Add(new LeaveChartModelItem(oneDate.Date, new DayWorkTypeInfoViewModel(oneDate.DayType.Type.ToDayWorkTypeModel(), oneDate.DayType.Name),
                GetLeaveTypesWithUsers(date.GroupBy(x => x.Type.Name)),
                oneDate.LeaveApproved?.ToLeaveApprovalStatusModel()));
        }

        // Each header counts the type's dated entries in total and split into work days, weekends
        // and work-free days; entries with any other day type add only to the total.
        var headerItems = leaveTypes.Select(type => new LeaveChartHeaderItem(new LeaveChartLeaveTypeModel(type.Key.Id, type.Key.Name, type.Key.Color, type.Key.SpecialType,type.Key.IsEditable),
            type.Count(), type.Count(x => x.DayType.Type == DayWorkType.WorkDay), type.Count(x => x.DayType.Type == DayWorkType.Weekend), type.Count(x => x.DayType.Type == DayWorkType.WorkFreeDay))).ToArray();

        return new GetPersonalLeaveChartResponse(headerItems, items.ToArray());
    }

    private static PersonalLeaveChartLeaveTypeWithUsernames[] GetLeaveTypesWithUsers(IEnumerable<IGrouping<string, LeavesByDate>> types)
    {
        var list = new List<PersonalLeaveChartLeaveTypeWithUsernames>();

        foreach (var type in types)
        {
            // Model data, day fraction and LeaveId come from this first entry, and names are kept
            // only for entries whose color matches it.
            var one = type.First();

            list.Add(new PersonalLeaveChartLeaveTypeWithUsernames(new LeaveChartLeaveTypeModel(one.Type.Id, one.Type.Name, one.Type.Color, one.Type.SpecialType, one.Type.IsEditable),
                one.DayFractionType.ToDayFractionTypeModel(),
                type.Where(x => x.Type.Color == one.Type.Color).Select(x => x.DisplayName).ToArray(), one.LeaveId));
        }

        return list.ToArray();
    }
}
