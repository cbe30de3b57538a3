/*
 * Leave length per day: HalfDay counts 0.5, Entire counts 1.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public enum DayFractionType
{
    Entire,
    HalfDay
}
