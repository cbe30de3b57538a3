/*
 * Maps work-day domain types to UI models. It converts the day-type enum, wraps a day-type info
 * model, and copies an optional named day, passing null through unchanged.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;

public record DayWorkTypeInfoViewModel(DayWorkTypeEnumModel Type, string Name)
{
	public static DayWorkTypeInfoViewModel CreateFromModel(DayWorkTypeInfoModel model)
	{
		return new DayWorkTypeInfoViewModel(model.Type.ToDayWorkTypeModel(), model.Name);
	}
}

public static class DayWorkTypeUiHandlersExtensions
{
	/// <summary>
	/// Only the three known day types map; any other value throws ArgumentOutOfRangeException, so
	/// adding a domain value requires a case here.
	/// </summary>
	public static DayWorkTypeEnumModel ToDayWorkTypeModel(this DayWorkType dayWorkType)
	{
		return dayWorkType switch
		{
			DayWorkType.WorkDay => DayWorkTypeEnumModel.WorkDay,
			DayWorkType.WorkFreeDay => DayWorkTypeEnumModel.WorkFreeDay,
			DayWorkType.Weekend => DayWorkTypeEnumModel.Weekend,
			_ => throw new ArgumentOutOfRangeException(nameof(dayWorkType), dayWorkType, null)
		};
	}
}

public record WorkDayWithNameModel(DateOnly Date, string Name)
{
	/// <summary>
	/// A null input gives a null model instead of throwing, so callers can pass days that may be
	/// missing.
	/// </summary>
	public static WorkDayWithNameModel? Create(WorkDayWithName? workFreeDay)
	{
		return workFreeDay is null ? null : new WorkDayWithNameModel(workFreeDay.Date, workFreeDay.Name);
	}
}
