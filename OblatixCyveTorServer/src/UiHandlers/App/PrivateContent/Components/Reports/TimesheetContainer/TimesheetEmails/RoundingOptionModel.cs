namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer.TimesheetEmails;

/// <summary>
/// The UI's names of the rounding options (see RoundingOption).
/// </summary>
public enum RoundingOptionModel
{
    Nearest,
    Top,
    Bottom,
    KeepSameTotal
}
