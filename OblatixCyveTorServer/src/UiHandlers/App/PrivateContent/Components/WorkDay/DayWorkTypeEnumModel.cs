/*
 * The UI's names of a day's kind: workday, work-free day, weekend.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;

public enum DayWorkTypeEnumModel
{
    WorkDay,
    WorkFreeDay,
    Weekend
}
