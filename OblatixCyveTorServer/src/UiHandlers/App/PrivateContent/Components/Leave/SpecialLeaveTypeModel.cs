/*
 * The UI's names of special leave types; annual leave alone.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

public enum SpecialLeaveTypeModel
{
    AnnualLeave
}
