/*
 * Defines the mediator request for a personal day work summary dashboard on one date, and its
 * reply, which bundles five models into one record.
 */
using System;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;

[UiRequest(UiRequestAccess.View)]
public record GetPersonalDayWorkSummaryDashboardRequest(DateOnly Date) : IRequest<GetPersonalDayWorkSummaryDashboardResponse>;

public record GetPersonalDayWorkSummaryDashboardResponse(
    PersonalDashboardTodayModel TodayData,
    PersonalDashboardDayWorkSummaryMonthlyComparisonModel MonthlyComparisonData,
    PersonalDashboardUntaggedTimeModel UntaggedTimeData,
    PersonalDashboardWorkHistoryModel WorkHistoryData,
    PersonalDashboardSettingsModel Settings)
{
    /// <summary>
    /// A fallback reply: its four data models are null despite their non-nullable types, so readers
    /// must check them before use; only Settings is built, with all three flags false.
    /// </summary>
    public static GetPersonalDayWorkSummaryDashboardResponse Empty = new(
        null!,
        null!,
        null!,
        null!,
        new PersonalDashboardSettingsModel(false, false, false));
}
