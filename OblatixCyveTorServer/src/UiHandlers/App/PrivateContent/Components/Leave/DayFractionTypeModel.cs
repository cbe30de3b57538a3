/*
 * Converts a leave's day fraction between the UI's enum and DayFractionType, in both directions,
 * by an explicit switch on each member.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

public enum DayFractionTypeModel
{
    Entire,
    HalfDay
}

public static class DayFractionTypeModelExtensions
{
    /// <summary>
    /// A value outside the named members, such as a cast number, throws ArgumentOutOfRangeException
    /// instead of being mapped by its number.
    /// </summary>
    public static DayFractionType ToDayFractionType(this DayFractionTypeModel dayFractionType) => dayFractionType switch
    {
        DayFractionTypeModel.Entire => DayFractionType.Entire,
        DayFractionTypeModel.HalfDay => DayFractionType.HalfDay,
        _ => throw new ArgumentOutOfRangeException(nameof(dayFractionType), dayFractionType, null)
    };

    public static DayFractionTypeModel ToDayFractionTypeModel(this DayFractionType dayFractionType) => dayFractionType switch
    {
        DayFractionType.Entire => DayFractionTypeModel.Entire,
        DayFractionType.HalfDay => DayFractionTypeModel.HalfDay,
        _ => throw new ArgumentOutOfRangeException(nameof(dayFractionType), dayFractionType, null)
    };
}
